/*
 * States the backup service can report: starting, running, idle, busy, stopping and stopped. There
 * are also disconnected, needs install, needs repair, needs configuration and error, each with a
 * Turkish label.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Application.ServiceControl;

public enum BackupServiceState
{
    [Display(Name = "Bilinmiyor")]
    Unknown,

    [Display(Name = "Başlıyor")]
    Starting,

    [Display(Name = "Çalışıyor")]
    Running,

    [Display(Name = "Beklemede")]
    Idle,

    [Display(Name = "Meşgul")]
    Busy,

    [Display(Name = "Durduruluyor")]
    Stopping,

    [Display(Name = "Durduruldu")]
    Stopped,

    [Display(Name = "Bağlantı yok")]
    Disconnected,

    [Display(Name = "Kurulum gerekli")]
    NeedsInstall,

    [Display(Name = "Onarım gerekli")]
    NeedsRepair,

    [Display(Name = "Ayar bekliyor")]
    NeedsConfiguration,

    [Display(Name = "Hata")]
    Error
}

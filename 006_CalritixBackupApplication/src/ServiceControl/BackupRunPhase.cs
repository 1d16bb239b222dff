/*
 * Phases of a backup run, each with a Turkish Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Application.ServiceControl;

public enum BackupRunPhase
{
    [Display(Name = "Yok")]
    None,

    [Display(Name = "Hazırlanıyor")]
    Preparing,

    [Display(Name = "Veritabanı yedekleniyor")]
    DatabaseBackup,

    [Display(Name = "Sıkıştırılıyor")]
    Compressing,

    [Display(Name = "Yükleniyor")]
    Uploading,

    /// <summary>
    /// Downloading is pinned at 10 and RetryWaiting at 5. That gives Preparing to Uploading the
    /// values 1 to 4 and Finalizing to Cancelled the values 6 to 9. Inserting a member here shifts
    /// the implicit values after it.
    /// </summary>
    [Display(Name = "İndiriliyor")]
    Downloading = 10,

    [Display(Name = "Tekrar deneme bekleniyor")]
    RetryWaiting = 5,

    [Display(Name = "Tamamlanıyor")]
    Finalizing,

    [Display(Name = "Tamamlandı")]
    Completed,

    [Display(Name = "Başarısız")]
    Failed,

    [Display(Name = "İptal edildi")]
    Cancelled
}

/*
 * Outcomes a service command can report: accepted, busy, unsupported, disconnected or failed.
 * There are also cases for a job not found, a required password and a checksum mismatch, each with
 * a Turkish label.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Application.ServiceControl;

public enum BackupServiceCommandStatus
{
    [Display(Name = "Bilinmiyor")]
    Unknown,

    [Display(Name = "Kabul edildi")]
    Accepted,

    [Display(Name = "İş bulunamadı")]
    JobNotFound,

    [Display(Name = "Meşgul")]
    Busy,

    [Display(Name = "Desteklenmiyor")]
    Unsupported,

    [Display(Name = "Servis bağlantısı yok")]
    Disconnected,

    [Display(Name = "Başarısız")]
    Failed,

    [Display(Name = "Parola gerekli")]
    PasswordRequired,

    [Display(Name = "Bütünlük doğrulaması başarısız")]
    ChecksumMismatch
}

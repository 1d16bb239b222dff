/*
 * Names the states a backup run can be in, each with a Turkish display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Domain.BackupRuns;

public enum BackupRunStatus
{
    [Display(Name = "Çalışıyor")]
    Running = 0,

    [Display(Name = "Başarılı")]
    Succeeded = 1,

    [Display(Name = "Kısmi başarılı")]
    PartiallySucceeded = 2,

    [Display(Name = "Başarısız")]
    Failed = 3,

    [Display(Name = "İptal edildi")]
    Cancelled = 4,
}

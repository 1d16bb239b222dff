using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Shared.Scheduling;

/// <summary>
/// Manual jobs run only on request; Cron jobs also run on their CronExpression.
/// </summary>
public enum BackupScheduleKind
{
    [Display(Name = "Elle")]
    Manual = 0,

    [Display(Name = "Zamanlanmış (CRON)")]
    Cron = 1
}

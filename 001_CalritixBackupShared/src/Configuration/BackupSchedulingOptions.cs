namespace Calritix.Backup.Shared.Configuration;

/// <summary>
/// Catch-up after downtime is enabled unless this is set to false.
/// </summary>
public sealed class BackupSchedulingOptions
{
    /// <summary>Servis, CRON saatinde açık değilken başlarsa son kaçırılmış plan için bir kez çalıştırma dener.</summary>
    public bool RunMissedScheduleOnServiceStart { get; set; } = true;
}

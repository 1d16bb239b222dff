using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Shared.Scheduling;

/// <summary>
/// One backup job: which database and file sources go to which storage targets, when it runs and
/// how long copies are kept. The limits default to the values of BackupJobDefaultsOptions.
/// </summary>
public sealed class BackupJobOptions
{
    /// <summary>
    /// Defaults to a new GUID written as 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public bool IsEnabled { get; set; } = true;

    public BackupScheduleKind ScheduleKind { get; set; }

    /// <summary>Quartz-format cron text, used when ScheduleKind is Cron.</summary>
    public string CronExpression { get; set; } = string.Empty;

    /// <summary>Windows or IANA time zone id the cron expression is read in.</summary>
    public string TimeZoneId { get; set; } = string.Empty;

    public int MaxConcurrentRuns { get; set; } = 1;

    public int MaxParallelism { get; set; } = 4;

    /// <summary>Null means the job has no end date.</summary>
    public DateTimeOffset? EndDate { get; set; }

    public int RetentionDays { get; set; } = 30;

    public List<string> DatabaseSourceIds { get; set; } = [];

    public List<string> FileSystemSourceIds { get; set; } = [];

    public List<string> StorageTargetIds { get; set; } = [];

    /// <summary>Null means the job uses the general ransomware settings.</summary>
    public RansomwareProtectionOptions? RansomwareProtection { get; set; }

    public FileBackupMode FileBackupMode { get; set; } = FileBackupMode.Full;

    /// <summary>With Differential mode, every this-many runs a full copy is taken.</summary>
    public int FullBackupIntervalRuns { get; set; } = 7;
}

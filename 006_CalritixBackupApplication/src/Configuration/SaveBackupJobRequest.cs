/*
 * Input for creating or updating a backup job: schedule, concurrency limits, retention, the ids of
 * its sources and storage targets, and optional ransomware protection and file backup mode
 * settings.
 */
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Scheduling;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// Unless given, file backups default to full mode with an interval of 7 runs.
/// </summary>
public sealed record SaveBackupJobRequest(
    string Id,
    string Name,
    bool IsEnabled,
    BackupScheduleKind ScheduleKind,
    string CronExpression,
    string TimeZoneId,
    int MaxConcurrentRuns,
    int MaxParallelism,
    DateTimeOffset? EndDate,
    int RetentionDays,
    IReadOnlyCollection<string> DatabaseSourceIds,
    IReadOnlyCollection<string> FileSystemSourceIds,
    IReadOnlyCollection<string> StorageTargetIds,
    RansomwareProtectionOptions? RansomwareProtection = null,
    FileBackupMode FileBackupMode = FileBackupMode.Full,
    int FullBackupIntervalRuns = 7);

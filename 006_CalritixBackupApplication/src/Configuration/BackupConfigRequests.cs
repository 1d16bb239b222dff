/*
 * Immutable records carrying backup job data: a summary with source and target counts plus status
 * flags, and a detail with schedule, limits, retention and the ids of linked sources and targets.
 */
using Calritix.Backup.Shared.Scheduling;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// CanRun and the inactive flags are supplied by the caller, not derived from the counts.
/// </summary>
public sealed record BackupJobSummary(
    string Id,
    string Name,
    bool IsEnabled,
    BackupScheduleKind ScheduleKind,
    string? CronExpression,
    int DatabaseSourceCount,
    int FileSourceCount,
    int StorageTargetCount,
    bool HasInactiveSource,
    bool HasInactiveTarget,
    bool CanRun);

/// <summary>
/// Callers that omit the last three arguments get no ransomware options, Differential mode and an
/// interval of 7.
/// </summary>
public sealed record BackupJobDetail(
    string Id,
    string Name,
    bool IsEnabled,
    BackupScheduleKind ScheduleKind,
    string? CronExpression,
    string TimeZoneId,
    int MaxConcurrentRuns,
    int MaxParallelism,
    DateTimeOffset? EndDate,
    int RetentionDays,
    IReadOnlyCollection<string> DatabaseSourceIds,
    IReadOnlyCollection<string> FileSystemSourceIds,
    IReadOnlyCollection<string> StorageTargetIds,
    Calritix.Backup.Shared.Configuration.RansomwareProtectionOptions? RansomwareProtection = null,
    FileBackupMode FileBackupMode = FileBackupMode.Differential,
    int FullBackupIntervalRuns = 7);

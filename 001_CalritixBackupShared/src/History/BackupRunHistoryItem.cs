/*
 * Records one finished backup run: its status, times, message, optional database, file path and
 * size, and per-target results. Job, suspicion and checkpoint details default to absent or false.
 */
using Calritix.Backup.Shared.Backup;

namespace Calritix.Backup.Shared.History;

public sealed record BackupRunHistoryItem(
    string RunId,
    BackupRunStatus Status,
    DateTimeOffset StartedAt,
    DateTimeOffset FinishedAt,
    string Message,
    string? DatabaseName,
    string? BackupFilePath,
    long? BackupSizeBytes,
    IReadOnlyCollection<BackupTargetHistoryItem> TargetResults,
    string? JobId = null,
    string? JobName = null,
    bool IsSuspicious = false,
    IReadOnlyList<string>? SuspiciousReasons = null,
    bool HasResumableCheckpoint = false);

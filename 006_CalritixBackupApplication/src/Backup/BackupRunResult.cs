/*
 * Immutable record describing a finished backup run's outcome, with per-database and per-target
 * results, a message, and optional artifacts and suspicion reasons.
 */
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Shared.Backup;

namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Artifacts and SuspiciousReasons default to null, not to empty collections.
/// </summary>
public sealed record BackupRunResult(
    string RunId,
    BackupRunStatus Status,
    DateTimeOffset StartedAt,
    DateTimeOffset FinishedAt,
    IReadOnlyList<DatabaseBackupResult> DatabaseBackups,
    IReadOnlyCollection<BackupTargetResult> TargetResults,
    string Message,
    IReadOnlyCollection<BackupArtifact>? Artifacts = null,
    bool IsSuspicious = false,
    IReadOnlyList<string>? SuspiciousReasons = null);

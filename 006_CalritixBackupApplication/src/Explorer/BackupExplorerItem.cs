using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Explorer;

/// <summary>
/// Denormalised, read-only projection of one (run × target) intersection:
/// the run's details together with the outcome at one storage target.
/// </summary>
public sealed record BackupExplorerItem(
    string RunId,
    string JobId,
    string JobName,
    string SourceName,
    string SourceProvider,
    BackupRunStatus RunStatus,
    DateTimeOffset StartedAt,
    DateTimeOffset FinishedAt,
    string TargetId,
    string TargetName,
    StorageProviderKind TargetProvider,
    BackupTargetStatus TargetStatus,
    string ObjectKey,
    long? SizeBytes,
    string Message,
    FileBackupArtifactKind ArtifactKind = FileBackupArtifactKind.Full,
    string? ParentRunId = null,
    DateTimeOffset? PurgeAfterUtc = null,
    string? Sha256Checksum = null);

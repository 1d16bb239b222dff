using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Outcome of one backup sent to one storage target. Optional fields stay null if not given, and
/// ArtifactKind defaults to Full.
/// </summary>
public sealed record BackupTargetResult(
    string TargetId,
    string TargetName,
    StorageProviderKind Provider,
    BackupTargetStatus Status,
    string Message,
    string? ObjectKey = null,
    long? SizeBytes = null,
    string? SourceName = null,
    string? SourceProvider = null,
    FileBackupArtifactKind ArtifactKind = FileBackupArtifactKind.Full,
    string? ParentRunId = null,
    string? Sha256Checksum = null);

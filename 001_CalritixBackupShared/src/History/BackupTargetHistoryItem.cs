/*
 * Records one run's result at a single storage target, with status, message, object key and size.
 * Source, parent run and checksum are optional, and the artifact kind defaults to Full.
 */
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Shared.History;

public sealed record BackupTargetHistoryItem(
    string TargetId,
    string TargetName,
    StorageProviderKind Provider,
    BackupTargetStatus Status,
    string Message,
    string? ObjectKey,
    long? SizeBytes,
    string? SourceName = null,
    string? SourceProvider = null,
    FileBackupArtifactKind ArtifactKind = FileBackupArtifactKind.Full,
    string? ParentRunId = null,
    string? Sha256Checksum = null);

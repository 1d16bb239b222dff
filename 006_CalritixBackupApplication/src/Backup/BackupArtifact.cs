using Calritix.Backup.Shared.Backup;

namespace Calritix.Backup.Application.Backup;

/// <summary>
/// One backup file to upload. By default it is a full copy with no parent run and no checksum.
/// </summary>
public sealed record BackupArtifact(
    string FilePath,
    string FileName,
    long SizeBytes,
    DateTimeOffset CreatedAt,
    string SourceDisplayName,
    string SourceProvider,
    FileBackupArtifactKind ArtifactKind = FileBackupArtifactKind.Full,
    string? ParentRunId = null,
    string? Sha256Checksum = null);

/*
 * Identifies the artifact whose restore chain ResolveRestoreChainAsync should rebuild.
 */
using Calritix.Backup.Shared.Backup;

namespace Calritix.Backup.Application.Explorer;

public sealed record BackupRestoreChainQuery(
    string TargetId,
    string SourceName,
    DateTimeOffset StartedAt,
    FileBackupArtifactKind ArtifactKind,
    string? ParentRunId);

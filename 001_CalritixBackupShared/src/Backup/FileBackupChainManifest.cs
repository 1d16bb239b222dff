/*
 * Names a backup run, its optional parent run, artifact kind and deleted paths.
 */
namespace Calritix.Backup.Shared.Backup;

public sealed record FileBackupChainManifest(FileBackupArtifactKind ArtifactKind, string RunId, string? ParentRunId, IReadOnlyList<string> DeletedRelativePaths);

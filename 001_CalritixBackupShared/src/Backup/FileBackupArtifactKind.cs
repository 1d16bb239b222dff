namespace Calritix.Backup.Shared.Backup;

/// <summary>
/// Full copies stand alone; an incremental copy holds only the files changed since the previous
/// run and is restored on top of its parent full copy (ParentRunId).
/// </summary>
public enum FileBackupArtifactKind
{
    Full = 0,
    Incremental = 1
}

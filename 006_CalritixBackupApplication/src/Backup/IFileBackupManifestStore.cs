namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Per job and source manifest used to decide what an incremental file backup must include.
/// </summary>
public interface IFileBackupManifestStore
{
    /// <summary>Henüz hiç başarılı yedek yoksa veya okunamazsa null döner (güvenli taraf: tam yedek).</summary>
    FileBackupManifest? TryRead(string jobId, string sourceId);

    void Save(FileBackupManifest manifest);
}

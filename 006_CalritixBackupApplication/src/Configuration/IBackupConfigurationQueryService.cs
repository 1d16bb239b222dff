/*
 * Read-side contract for configuration. GetSnapshotAsync returns a whole
 * BackupConfigurationSnapshot, and the four Get methods each fetch one detail by id, with a
 * nullable result when nothing matches.
 */
namespace Calritix.Backup.Application.Configuration;

public interface IBackupConfigurationQueryService
{
    Task<BackupConfigurationSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);

    Task<BackupJobDetail?> GetBackupJobAsync(string jobId, CancellationToken cancellationToken = default);

    Task<DatabaseSourceDetail?> GetDatabaseSourceAsync(string sourceId, CancellationToken cancellationToken = default);

    Task<FileSourceDetail?> GetFileSourceAsync(string sourceId, CancellationToken cancellationToken = default);

    Task<StorageTargetDetail?> GetStorageTargetAsync(string targetId, CancellationToken cancellationToken = default);
}

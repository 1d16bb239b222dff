/*
 * Contract that syncs the backup configuration with one storage target. It tries to upload a
 * snapshot, checks whether a cloud snapshot exists, and downloads it, with a nullable result.
 */
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Configuration;

public interface IBackupConfigurationCloudSync
{
    Task TryUploadAsync(StorageTargetOptions target, BackupConfiguration configuration, CancellationToken cancellationToken = default);

    Task<bool> HasCloudSnapshotAsync(StorageTargetOptions target, CancellationToken cancellationToken = default);

    Task<BackupConfiguration?> DownloadSnapshotAsync(StorageTargetOptions target, CancellationToken cancellationToken = default);
}

/*
 * Contract that syncs run history with cloud storage. It tries to upload one history item, checks
 * for a cloud catalog, and downloads it. Both catalog calls take an optional target.
 */
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.History;

public interface IBackupRunHistoryCloudSync
{
    Task TryUploadAsync(BackupRunHistoryItem item, CancellationToken cancellationToken = default);

    Task<bool> HasCloudCatalogAsync(StorageTargetOptions? target = null, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<BackupRunHistoryItem>> DownloadCatalogAsync(StorageTargetOptions? target = null, CancellationToken cancellationToken = default);
}

/*
 * Contract for browsing stored backups. It searches by query, resolves the chain of items a
 * restore needs, and lists held items. HoldAsync and UnholdAsync address one item by run id,
 * target id and object key and report a bool.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Explorer;

public interface IBackupExplorerService
{
    Task<IReadOnlyCollection<BackupExplorerItem>> SearchAsync(BackupExplorerQuery query, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<BackupExplorerItem>> ResolveRestoreChainAsync(BackupRestoreChainQuery query, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<BackupExplorerItem>> ListHeldAsync(CancellationToken cancellationToken = default);

    Task<bool> HoldAsync(string runId, string targetId, string objectKey, CancellationToken cancellationToken = default);

    Task<bool> UnholdAsync(string runId, string targetId, string objectKey, CancellationToken cancellationToken = default);
}

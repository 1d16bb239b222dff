/*
 * Status-change records of storage servers, listed per server id; no delete is declared, unlike
 * capacity changes.
 */
using Calritix.Backup.Platform.Domain.Storage;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IStorageServerStatusChangeRepository : IRepository<
    StorageServerStatusChange
    , StorageServerStatusChangeId
    >
{
    Task<IReadOnlyCollection<StorageServerStatusChange>> ListByServerAsync(
        StorageServerId storageServerId, CancellationToken cancellationToken = default
    );
}

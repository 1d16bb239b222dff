/*
 * Capacity-change history of storage servers: list every change for one server, get its most
 * recent change, and delete a change record.
 */
using Calritix.Backup.Platform.Domain.Storage;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IStorageServerCapacityChangeRepository : IRepository<
    StorageServerCapacityChange, StorageServerCapacityChangeId
    >
{
    Task<IReadOnlyCollection<StorageServerCapacityChange>> ListByServerAsync(
        StorageServerId storageServerId, CancellationToken cancellationToken = default);

    /// <summary>Bu depolama sunucusundaki en son kapasite değişikliğini döner.</summary>
    Task<StorageServerCapacityChange> GetLatestByServerAsync(
        StorageServerId storageServerId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the storage server status-change records, capacity changes declare a delete
    /// operation.
    /// </summary>
    Task DeleteAsync(
        StorageServerCapacityChange change, CancellationToken cancellationToken = default);
}

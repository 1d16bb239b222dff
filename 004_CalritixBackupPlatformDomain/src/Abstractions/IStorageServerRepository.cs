/*
 * Storage-server data access with a listing optionally limited to active servers, deletion, and an
 * update that checks an expected version number.
 */
using Calritix.Backup.Platform.Domain.Storage;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IStorageServerRepository : IRepository<StorageServer, StorageServerId>
{
    Task<IReadOnlyCollection<StorageServer>> ListAsync(
        bool onlyActive = false, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Pair this with the UpdateAsync overload below, passing the value read here as
    /// expectedVersion.
    /// </summary>
    uint GetVersion(StorageServer server);

    Task UpdateAsync(
        StorageServer server, uint expectedVersion
        , CancellationToken cancellationToken = default
    );

    Task DeleteAsync(StorageServer server, CancellationToken cancellationToken = default);
}

/*
 * Contract for providers that copy objects between targets on the server side.
 * SupportsServerSideCopy reports whether a given source and destination pair allows the copy.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

public interface IServerSideCopyStorageProvider
{
    bool SupportsServerSideCopy(StorageTargetOptions source, StorageTargetOptions destination);

    Task<Calritix.Backup.Application.Storage.Operations.StorageOperationResult> CopyAsync(Calritix.Backup.Application.Storage.Operations.StorageCopyRequest request, CancellationToken cancellationToken = default);
}

/*
 * Contract for one storage backend, chosen by its Provider kind. It tests a target, uploads,
 * downloads and deletes objects, each returning a StorageOperationResult, and lists object
 * descriptors.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

public interface IStorageProvider
{
    /// <summary>
    /// This is the StorageProviderKind that IStorageProviderResolver.Resolve takes.
    /// </summary>
    StorageProviderKind Provider { get; }

    /// <summary>
    /// TestAsync returns no value, so a failed test can only surface as a faulted task.
    /// </summary>
    Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default);

    Task<Calritix.Backup.Application.Storage.Operations.StorageOperationResult> UploadAsync(Calritix.Backup.Application.Storage.Operations.StorageUploadRequest request, CancellationToken cancellationToken = default);

    Task<Calritix.Backup.Application.Storage.Operations.StorageOperationResult> DownloadAsync(Calritix.Backup.Application.Storage.Operations.StorageDownloadRequest request, CancellationToken cancellationToken = default);

    Task<Calritix.Backup.Application.Storage.Operations.StorageOperationResult> DeleteAsync(Calritix.Backup.Application.Storage.Operations.StorageDeleteRequest request, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<Calritix.Backup.Application.Storage.Operations.StorageObjectDescriptor>> ListAsync(Calritix.Backup.Application.Storage.Operations.StorageListRequest request, CancellationToken cancellationToken = default);
}

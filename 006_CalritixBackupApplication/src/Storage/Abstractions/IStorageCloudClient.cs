/*
 * Declares the storage operations of listing, downloading, deleting and copying objects, each
 * taking one request record and a cancellation token instead of separate arguments.
 */
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Abstractions;

public interface IStorageCloudClient
{
    Task<IReadOnlyList<StorageObjectDescriptor>> ListObjectsAsync(
        StorageListRequest request,
        CancellationToken cancellationToken);

    Task DownloadObjectAsync(
        StorageDownloadRequest request,
        CancellationToken cancellationToken);

    Task DeleteObjectAsync(
        StorageDeleteRequest request,
        CancellationToken cancellationToken);

    /// <summary>
    /// Copy is the only operation whose request holds two targets, one for the source object and
    /// one for the destination.
    /// </summary>
    Task CopyObjectAsync(
        StorageCopyRequest request,
        CancellationToken cancellationToken);
}

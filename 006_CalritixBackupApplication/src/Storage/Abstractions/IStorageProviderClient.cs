/*
 * Declares a storage client for one provider kind, reported by ProviderType, that takes the target
 * options as an explicit argument on every call, for authentication, a connection check, listing,
 * download and delete.
 */
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage.Abstractions;

public interface IStorageProviderClient
{
    StorageProviderKind ProviderType { get; }

    Task<StorageAuthenticationResult> AuthenticateAsync(
        StorageTargetOptions target,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gives only a yes or no answer, while AuthenticateAsync also returns a message and tokens.
    /// </summary>
    Task<bool> TestConnectionAsync(
        StorageTargetOptions target,
        CancellationToken cancellationToken);

    Task<IReadOnlyList<StorageObjectDescriptor>> ListObjectsAsync(
        StorageTargetOptions target,
        string? prefix,
        CancellationToken cancellationToken);

    Task DownloadObjectAsync(
        StorageTargetOptions target,
        string objectKey,
        string destinationFilePath,
        bool overwrite,
        CancellationToken cancellationToken);

    Task DeleteObjectAsync(
        StorageTargetOptions target,
        string objectKey,
        CancellationToken cancellationToken);
}

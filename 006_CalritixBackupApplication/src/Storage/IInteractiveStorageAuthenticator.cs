/*
 * Contract for a storage provider kind that needs an interactive connect step; it returns an
 * authentication result for a target.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

public interface IInteractiveStorageAuthenticator
{
    StorageProviderKind Provider { get; }

    Task<Calritix.Backup.Application.Storage.Operations.StorageAuthenticationResult> ConnectAsync(StorageTargetOptions target, CancellationToken cancellationToken = default);
}

using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

/// <summary>
/// Capability lookup for storage providers.
/// </summary>
public interface IStorageProviderCapabilityRegistry
{
    IReadOnlyCollection<StorageProviderCapability> List();

    StorageProviderCapability Get(StorageProviderKind provider);
}

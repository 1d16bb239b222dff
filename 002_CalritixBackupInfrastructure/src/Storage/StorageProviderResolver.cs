using Calritix.Backup.Application.Storage;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Infrastructure.Storage;

/// <summary>
/// Picks the registered provider whose Provider equals the requested kind. The container hands over
/// every IStorageProvider registration, so each kind must be registered once; when a kind appears
/// twice the first registration wins.
/// </summary>
public sealed class StorageProviderResolver : IStorageProviderResolver
{
    private readonly IReadOnlyDictionary<StorageProviderKind, IStorageProvider> providers;

    public StorageProviderResolver(IEnumerable<IStorageProvider> providers)
    {
        ArgumentNullException.ThrowIfNull(providers);
        var byKind = new Dictionary<StorageProviderKind, IStorageProvider>();
        foreach (var provider in providers)
        {
            byKind.TryAdd(provider.Provider, provider);
        }

        this.providers = byKind;
    }

    /// <summary>
    /// A kind with no registered provider throws, so a target of an unsupported kind fails loudly
    /// instead of going to another provider.
    /// </summary>
    public IStorageProvider Resolve(StorageProviderKind provider)
    {
        return providers.TryGetValue(provider, out var storageProvider)
            ? storageProvider
            : throw new InvalidOperationException($"Bu depolama türü için kayıtlı sağlayıcı yok: {provider}");
    }
}

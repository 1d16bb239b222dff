using Calritix.Platform.Common.Paths;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Activation;

/// <summary>
/// Storage usage last reported for this service's platform storage.
/// </summary>
public interface IStorageUsageStateStore
{
}

/// <summary>
/// File-backed storage usage state of the service; it only knows where its file lives.
/// </summary>
public sealed class FileStorageUsageStateStore : IStorageUsageStateStore
{
    public FileStorageUsageStateStore(IOptions<FileStorageUsageStateStoreOptions> options)
    {
        FilePath = options.Value.FilePath;
    }

    public string FilePath { get; }
}

public sealed class FileStorageUsageStateStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "storage-usage-state.json");
}

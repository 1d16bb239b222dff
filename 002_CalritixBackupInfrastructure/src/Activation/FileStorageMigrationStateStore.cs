using Calritix.Platform.Common.Paths;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Activation;

/// <summary>
/// State of a storage migration the platform asked this service to make.
/// </summary>
public interface IStorageMigrationStateStore
{
}

/// <summary>
/// File-backed storage migration state of the service; it only knows where its file lives.
/// </summary>
public sealed class FileStorageMigrationStateStore : IStorageMigrationStateStore
{
    public FileStorageMigrationStateStore(IOptions<FileStorageMigrationStateStoreOptions> options)
    {
        FilePath = options.Value.FilePath;
    }

    public string FilePath { get; }
}

public sealed class FileStorageMigrationStateStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "storage-migration-state.json");
}

using Calritix.Platform.Common.Paths;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Activation;

/// <summary>
/// State of the service's own maintenance mode.
/// </summary>
public interface IMaintenanceModeStateStore
{
}

/// <summary>
/// File-backed maintenance mode state of the service; it only knows where its file lives.
/// </summary>
public sealed class FileMaintenanceModeStateStore : IMaintenanceModeStateStore
{
    public FileMaintenanceModeStateStore(IOptions<FileMaintenanceModeStateStoreOptions> options)
    {
        FilePath = options.Value.FilePath;
    }

    public string FilePath { get; }
}

public sealed class FileMaintenanceModeStateStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "maintenance-mode-state.json");
}

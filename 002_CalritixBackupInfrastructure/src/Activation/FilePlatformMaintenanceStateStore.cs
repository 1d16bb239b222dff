using Calritix.Platform.Common.Paths;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Activation;

/// <summary>
/// Platform maintenance announced to this service.
/// </summary>
public interface IPlatformMaintenanceStateStore
{
}

/// <summary>
/// File-backed platform maintenance state of the service; it only knows where its file lives.
/// </summary>
public sealed class FilePlatformMaintenanceStateStore : IPlatformMaintenanceStateStore
{
    public FilePlatformMaintenanceStateStore(IOptions<FilePlatformMaintenanceStateStoreOptions> options)
    {
        FilePath = options.Value.FilePath;
    }

    public string FilePath { get; }
}

public sealed class FilePlatformMaintenanceStateStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "platform-maintenance-state.json");
}

using Calritix.Platform.Common.Paths;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Activation;

/// <summary>
/// Subscription access the platform last granted this service.
/// </summary>
public interface ISubscriptionAccessStateStore
{
}

/// <summary>
/// File-backed subscription access state of the service; it only knows where its file lives.
/// </summary>
public sealed class FileSubscriptionAccessStateStore : ISubscriptionAccessStateStore
{
    public FileSubscriptionAccessStateStore(IOptions<FileSubscriptionAccessStateStoreOptions> options)
    {
        FilePath = options.Value.FilePath;
    }

    public string FilePath { get; }
}

public sealed class FileSubscriptionAccessStateStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "subscription-access-state.json");
}

/*
 * Default location of the activation JSON file under the Backup service's persistent data root.
 */
using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.Activation;

public sealed class FileServiceActivationInfoStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "service-activation.json");
}

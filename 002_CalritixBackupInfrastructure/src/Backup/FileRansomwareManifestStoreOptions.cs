using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class FileRansomwareManifestStoreOptions
{
    /// <summary>
    /// Directory to save the manifest.
    /// </summary>
    public string DirectoryPath { get; set; }=Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "ransomware-manifests");
}

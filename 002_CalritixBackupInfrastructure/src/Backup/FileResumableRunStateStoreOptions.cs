using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class FileResumableRunStateStoreOptions
{
    /// <summary>
    /// Directory containing the status files.
    /// </summary>
    public string DirectoryPath { get; set; }=Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "resumable-runs");
}

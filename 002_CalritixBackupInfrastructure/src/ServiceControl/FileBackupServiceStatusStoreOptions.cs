using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.ServiceControl;

public sealed class FileBackupServiceStatusStoreOptions
{
    /// <summary>
    /// JSON file rewritten with the latest status after every change.
    /// </summary>
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "service-status.json");
}

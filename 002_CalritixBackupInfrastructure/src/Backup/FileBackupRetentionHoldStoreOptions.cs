using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class FileBackupRetentionHoldStoreOptions
{
    /// <summary>
    /// Path of the JSON file that saves the pseudo-immutable hold records.
    /// The default is in files that survive the backup service restart.
    /// </summary>
    public string FilePath { get; set; }=Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "backup-retention-hold.json");
}

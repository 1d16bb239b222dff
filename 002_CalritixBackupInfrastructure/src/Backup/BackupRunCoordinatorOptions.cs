using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class BackupRunCoordinatorOptions
{
    /// <summary>
    /// Folder under which each run gets its own working folder for its artifacts. It survives
    /// restarts, so an interrupted run can resume from the artifacts it already built.
    /// </summary>
    public string WorkingDirectoryPath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "work");
}

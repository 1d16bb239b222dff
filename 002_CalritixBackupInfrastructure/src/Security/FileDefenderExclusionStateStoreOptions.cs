using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Infrastructure.Security;

public sealed class FileDefenderExclusionStateStoreOptions
{
    /// <summary>
    /// JSON file holding the outcome of the latest Windows Defender exclusion attempt.
    /// </summary>
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "defender-exclusion-state.json");
}

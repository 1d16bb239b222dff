/*
 * Builds the path Downloads/Chrono Backup under the current user's profile folder; it only joins
 * strings and never creates the directory.
 */
namespace Calritix.Backup.Shared.Paths;

public static class ChronoBackupDownloadPaths
{
    public static string GetDownloadRootDirectory()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Downloads",
            "Chrono Backup");
    }
}

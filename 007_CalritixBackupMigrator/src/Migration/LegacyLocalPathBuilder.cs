/*
 * Builds a legacy local backup folder for a source category under the current user's Documents
 * folder, such as Documents/ChronoBackup/Database.
 */
namespace Calritix.Backup.Migrator.Migration;

public static class LegacyLocalPathBuilder
{
    private const string RootFolderName = "ChronoBackup";

    public static string BuildRootPath(LegacyLocalSourceCategory category)
    {
        var documentsRoot = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // Any category other than Database or File throws ArgumentOutOfRangeException rather than
        // producing a path.
        var categoryFolder = category switch
        {
            LegacyLocalSourceCategory.Database => "Database",
            LegacyLocalSourceCategory.File => "File",
            _ => throw new ArgumentOutOfRangeException(nameof(category), category, null),
        };

        return Path.Combine(documentsRoot, RootFolderName, categoryFolder);
    }
}

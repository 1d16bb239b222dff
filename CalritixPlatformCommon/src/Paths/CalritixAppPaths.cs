namespace Calritix.Platform.Common.Paths;

/// <summary>
/// Data folders of the Calritix products. Both roots sit under a "Calritix" folder followed by the
/// product's folder name; the methods build the path only and create nothing.
/// </summary>
public static class CalritixAppPaths
{
    private const string CompanyFolderName = "Calritix";

    /// <summary>
    /// Per-user data of a desktop application (local application data, e.g.
    /// %LOCALAPPDATA%\Calritix\Platform.Ui).
    /// </summary>
    public static string GetApplicationDataRoot(string productFolderName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(productFolderName);
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            CompanyFolderName,
            productFolderName);
    }

    /// <summary>
    /// Machine-wide data of a Windows service that must survive updates and user changes
    /// (common application data, e.g. %ProgramData%\Calritix\Backup).
    /// </summary>
    public static string GetServicePersistentDataRoot(string productFolderName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(productFolderName);
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            CompanyFolderName,
            productFolderName);
    }
}

using Calritix.Platform.Common.Paths;

namespace Calritix.Platform.Common.Security;

/// <summary>
/// Where LocalSecretProtector keeps the key file it creates on first use. SecureDirectory keeps it
/// in the given key directory, readable and writable only by its owner where the system has
/// owner-only file modes (Unix); on Windows the directory's own access rules apply.
/// </summary>
public enum ServiceSecretKeyLocation
{
    SecureDirectory = 0
}

/// <summary>
/// Adds the default key directory to ServiceSecretKeyLocation, so callers write
/// ServiceSecretKeyLocation.GetKeyDirectory().
/// </summary>
public static class ServiceSecretKeyLocationExtensions
{
    extension(ServiceSecretKeyLocation)
    {
        /// <summary>
        /// The machine-wide key folder shared by the console and the service (e.g.
        /// %ProgramData%\Calritix\Keys). The path is only built; the folder is created with the
        /// key.
        /// </summary>
        public static string GetKeyDirectory() => CalritixAppPaths.GetServicePersistentDataRoot("Keys");
    }
}

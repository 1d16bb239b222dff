// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider (Syncfusion.Licensing), which no
// registry serves here. It grants nothing: the key the caller passes is neither checked nor kept.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    /// <summary>
    /// Accepts the key the application registers at start-up; the stand-in controls need no licence.
    /// </summary>
    public static void RegisterLicense(string licenseKey)
    {
    }
}

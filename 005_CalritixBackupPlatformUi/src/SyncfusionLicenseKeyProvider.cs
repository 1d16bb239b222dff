/*
 * Exposes a single compile-time string constant, Value, which callers read directly.
 */
namespace Calritix.Backup.Platform.Ui;

internal static class SyncfusionLicenseKeyProvider
{
    public const string Value = "YOUR_SYNCFUSION_LICENSE_KEY";
}

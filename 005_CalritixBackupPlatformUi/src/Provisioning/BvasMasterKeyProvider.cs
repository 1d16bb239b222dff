/*
 * Exposes a single compile-time string constant, Value, which callers read directly.
 */
namespace Calritix.Backup.Platform.Ui.Provisioning;

internal static class BvasMasterKeyProvider
{
    public const string Value = "YOUR_BVAS_MASTER_KEY_BASE64";
}

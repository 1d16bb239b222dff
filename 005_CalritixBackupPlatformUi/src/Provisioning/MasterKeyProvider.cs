/*
 * Exposes a single compile-time string constant, Value, which callers read directly.
 */
namespace Calritix.Backup.Platform.Ui.Provisioning;

internal static class MasterKeyProvider
{
    public const string Value = "YOUR_MASTER_KEY_BASE64";
}

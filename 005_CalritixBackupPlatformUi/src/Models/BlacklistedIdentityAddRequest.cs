/*
 * Form data for adding a blacklist entry; every field starts as an empty string, never null.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class BlacklistedIdentityAddRequest
{
    public string Kind { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
}

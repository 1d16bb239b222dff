/*
 * A mutable draft for a gateway provider editor.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform yöneticisinin providers editöründeki draft.
/// </summary>
public sealed class PaymentGatewayProviderEditRequest
{
    public string Code { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public bool IsEnabled { get; set; }

    /// <summary>
    /// Keys compare ordinally, so parameter names that differ only in letter case count as separate
    /// entries.
    /// </summary>
    public Dictionary<string, string> Parameters { get; set; } = new(StringComparer.Ordinal);
}

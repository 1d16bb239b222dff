namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform yöneticisinin ödeme yöntemi (gateway) entegrasyonu grid'indeki satır.
/// <c>Code</c> gateway'in stabil adıdır; <c>DisplayName</c> gösteri adı.
/// </summary>
public sealed class PaymentGatewayProviderRow
{
    public required string ProviderId { get; init; }

    /// <summary>Stabil gateway adı.</summary>
    public required string Code { get; init; }

    public required string DisplayName { get; init; }

    public bool IsEnabled { get; init; }

    /// <summary>
    /// Required, so the row is always built with a parameter set; ParameterCount reads it directly.
    /// </summary>
    public required IReadOnlyDictionary<string, string> Parameters { get; init; }

    /// <summary>
    /// Same "Aktif"/"Pasif" labels as the other grid rows.
    /// </summary>
    public string StatusText => this.IsEnabled ? "Aktif" : "Pasif";

    public int ParameterCount => this.Parameters.Count;
}

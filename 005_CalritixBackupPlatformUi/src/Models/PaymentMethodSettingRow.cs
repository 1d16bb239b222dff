namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform yöneticisinin ödeme yöntemleri grid'indeki satır.
/// </summary>
public sealed class PaymentMethodSettingRow
{
    public required string Method { get; init; }

    public required string MethodDisplayName { get; init; }

    public bool IsEnabledForSelfService { get; init; }

    /// <summary>Gösterilecek talimat metni.</summary>
    public string? InstructionsText { get; init; }

    public string? IbanNumber { get; init; }

    /// <summary>
    /// Status here means self-service availability only, shown as "Aktif" or "Pasif"; the IBAN and
    /// instructions do not affect it.
    /// </summary>
    public string StatusText => this.IsEnabledForSelfService ? "Aktif" : "Pasif";
}

/*
 * Read-only display row for one product price, with computed text that formats amount, VAT,
 * baseline, validity dates and status for a grid.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProductPriceRow
{
    public required string PriceId { get; init; }

    public required string ProductId { get; init; }

    public decimal Amount { get; init; }

    public required string Currency { get; init; }

    public DateTimeOffset EffectiveFromUtc { get; init; }

    public DateTimeOffset? EffectiveToUtc { get; init; }

    public bool IsCurrent { get; init; }

    public int SubscriptionCount { get; init; }

    public int? StorageGigabytesBaseline { get; init; }

    public string? BillingCycle { get; init; }

    public decimal VatRatePercent { get; init; }

    public bool IsVatIncluded { get; init; }

    public string AmountDisplay => $"{Amount:N2} {Currency}";

    /// <summary>
    /// Example: 18 percent included shows %18 (Dahil); the 0.## format drops trailing zeros, so
    /// 20.50 shows 20.5.
    /// </summary>
    public string VatDisplay => $"%{VatRatePercent:0.##} ({(IsVatIncluded ? "Dahil" : "Hariç")})";

    /// <summary>
    /// A storage baseline picks the GB form, otherwise the per-user form; a null or unrecognised
    /// cycle falls back to the text without a period.
    /// </summary>
    public string BaselineDisplay =>
        StorageGigabytesBaseline is { } baseline
            ? BillingCycle switch
            {
                "Monthly" => $"{baseline} GB - Aylık",
                "Yearly" => $"{baseline} GB - Yıllık",
                _ => $"{baseline} GB"
            }
            : BillingCycle switch
            {
                "Monthly" => "1 Kullanıcı/Ay",
                "Yearly" => "1 Kullanıcı/Yıl",
                _ => "Kullanıcı"
            };

    /// <summary>
    /// Converts the UTC value to the machine's local time zone before formatting, so an instant
    /// near midnight can show a different day.
    /// </summary>
    public string EffectiveFromDisplay => EffectiveFromUtc.LocalDateTime.ToString("dd.MM.yyyy");

    public string EffectiveToDisplay => EffectiveToUtc is null ? "Süresiz" : EffectiveToUtc.Value.LocalDateTime.ToString("dd.MM.yyyy");

    public string StatusText => IsCurrent ? "Geçerli" : "Geçmiş";
}

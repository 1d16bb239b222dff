/*
 * Display row for a currency with derived status, rate-source, rate and timestamp texts.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencyRow
{
    public required string CurrencyId { get; init; }
    public required string Code { get; init; }
    public required string Name { get; init; }
    public required string Symbol { get; init; }
    public decimal? LatestRateToTry { get; init; }
    public required string RateSource { get; init; }
    public DateTimeOffset? LatestRateAsOfUtc { get; init; }
    public bool IsActive { get; init; }
    public string StatusText => IsActive ? "Aktif" : "Pasif";
    /// <summary>
    /// Only "Automatic", compared case-insensitively, shows as "Otomatik"; any other source shows
    /// as "Manuel".
    /// </summary>
    public string RateSourceDisplay => string.Equals(RateSource, "Automatic", StringComparison.OrdinalIgnoreCase)
        ? "Otomatik"
        : "Manuel";
    /// <summary>
    /// Both rate texts show "-" when no rate has been recorded.
    /// </summary>
    public string RateDisplay => LatestRateToTry.HasValue ? LatestRateToTry.Value.ToString("N4") : "-";
    public string RateUpdatedDisplay => LatestRateAsOfUtc.HasValue ? LatestRateAsOfUtc.Value.LocalDateTime.ToString("dd.MM.yyyy HH:mm") : "-";
    /// <summary>
    /// With Code "USD" and Name "US Dollar" this gives "USD — US Dollar"; an empty code shows the
    /// name alone.
    /// </summary>
    public string DisplayText => string.IsNullOrEmpty(Code) ? Name : $"{Code} — {Name}";
}

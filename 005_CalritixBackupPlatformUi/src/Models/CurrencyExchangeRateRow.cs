/*
 * Display row for one stored exchange rate, deriving a source label, a four-decimal rate and
 * local-time timestamps.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencyExchangeRateRow
{
    public required string ExchangeRateId { get; init; }
    public required string CurrencyId { get; init; }
    public required string CurrencyCode { get; init; }
    public required decimal RateToTry { get; init; }
    public required string Source { get; init; }
    public required DateTimeOffset AsOfUtc { get; init; }
    public required DateTimeOffset CreatedAtUtc { get; init; }

    /// <summary>
    /// Case-insensitive: "Automatic" shows as "TCMB", "Foreks" as "Foreks", and every other value,
    /// including "Manual", as "Manuel".
    /// </summary>
    public string SourceDisplay =>
        string.Equals(Source, "Automatic", StringComparison.OrdinalIgnoreCase) ? "TCMB"
        : string.Equals(Source, "Foreks", StringComparison.OrdinalIgnoreCase) ? "Foreks"
        : "Manuel";

    /// <summary>
    /// Four decimals with current-culture grouping, e.g. 1234.5 shows as "1,234.5000" under en-US.
    /// </summary>
    public string RateDisplay => RateToTry.ToString("N4");

    /// <summary>
    /// Both timestamps are converted to local time before formatting.
    /// </summary>
    public string AsOfDisplay => AsOfUtc.LocalDateTime.ToString("dd.MM.yyyy HH:mm");

    public string CreatedAtDisplay => CreatedAtUtc.LocalDateTime.ToString("dd.MM.yyyy HH:mm");
}

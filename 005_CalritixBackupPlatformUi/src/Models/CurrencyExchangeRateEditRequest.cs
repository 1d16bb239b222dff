/*
 * Form data for one exchange rate; RateToTry starts at zero and AsOfUtc at the current instant.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencyExchangeRateEditRequest
{
    public Guid CurrencyId { get; set; }
    public decimal RateToTry { get; set; }
    public DateTimeOffset AsOfUtc { get; set; } = DateTimeOffset.Now;
    public string Source { get; set; } = "Manual";
}

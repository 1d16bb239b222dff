/*
 * Editable currency fields; RateSource starts as "Manual", one of CurrencyRateSourceOption's
 * values.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencyEditRequest
{
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string RateSource { get; set; } = "Manual";
}

/*
 * Builds the prompt from CurrencyCode and AsOfDisplay. Both are unnotified plain properties, so
 * they must be filled in before the dialog binds.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Currencies;

public sealed class CurrencyExchangeRateDeleteViewModel : ViewModelBase
{
    public string CurrencyCode { get; set; } = string.Empty;

    public string AsOfDisplay { get; set; } = string.Empty;

    public string HeaderText => $"'{CurrencyCode}' dövizinin {AsOfDisplay} tarihli kur kaydını KALICI olarak silmek üzeresiniz";
}

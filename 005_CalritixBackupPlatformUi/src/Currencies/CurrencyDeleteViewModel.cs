/*
 * Builds the delete prompt from CurrencyName. Neither property raises change notification, so the
 * name has to be set before the dialog binds.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Currencies;

public sealed class CurrencyDeleteViewModel : ViewModelBase
{
    public string CurrencyName { get; set; } = string.Empty;

    public string HeaderText => $"'{CurrencyName}' dövizini KALICI olarak silmek üzeresiniz";
}

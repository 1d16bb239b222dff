namespace Calritix.Backup.Platform.Ui.Products;

using Calritix.Platform.Common.Mvvm;

/// <summary>
/// ViewModel for <see cref="ProductPriceDeleteDialog"/> — simple confirmation modal; no
/// field editing, just a confirm/cancel decision.
/// </summary>
public sealed class ProductPriceDeleteViewModel : ViewModelBase
{
    private string amountDisplay = string.Empty;

    /// <summary>
    /// Raises HeaderText too, so the caller may set it after the dialog is built.
    /// </summary>
    public string AmountDisplay
    {
        get => amountDisplay;
        set
        {
            if (SetProperty(ref amountDisplay, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    public string HeaderText => $"'{AmountDisplay}' fiyatını KALICI olarak silmek üzeresiniz";
}

/*
 * Hosts the exchange-rate editor. Confirm returns true only after the view model's Validate
 * succeeds; otherwise the window stays open with DialogResult unset.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Currencies;

public partial class CurrencyExchangeRateEditDialog : ChromelessWindow
{
    private readonly CurrencyExchangeRateEditViewModel viewModel;

    public CurrencyExchangeRateEditDialog(CurrencyExchangeRateEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

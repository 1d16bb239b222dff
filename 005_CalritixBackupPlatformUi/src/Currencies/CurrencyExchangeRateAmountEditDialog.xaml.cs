/*
 * Hosts the rate-amount editor. Confirm first re-runs the view model's Validate, and on failure
 * the window stays open with DialogResult unset instead of returning true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Currencies;

public partial class CurrencyExchangeRateAmountEditDialog : ChromelessWindow
{
    private readonly CurrencyExchangeRateAmountEditViewModel viewModel;

    public CurrencyExchangeRateAmountEditDialog(CurrencyExchangeRateAmountEditViewModel viewModel)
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

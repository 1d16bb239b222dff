/*
 * Shows the confirmation for deleting one exchange-rate record. Only the confirm button closes it
 * with DialogResult true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Currencies;

public partial class CurrencyExchangeRateDeleteDialog : ChromelessWindow
{
    public CurrencyExchangeRateDeleteDialog(CurrencyExchangeRateDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e) => DialogResult = true;
}

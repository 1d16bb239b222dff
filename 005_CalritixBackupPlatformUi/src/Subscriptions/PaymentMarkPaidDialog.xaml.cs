/*
 * Shows the mark-paid view model in a chromeless window; confirming closes it with a true dialog
 * result, without any check.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class PaymentMarkPaidDialog : ChromelessWindow
{
    public PaymentMarkPaidDialog(PaymentMarkPaidViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Closes with a true result only after the view model's reason check passes; otherwise the window
 * stays open and shows the message.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class PaymentRejectDialog : ChromelessWindow
{
    public PaymentRejectDialog(PaymentRejectViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (DataContext is not PaymentRejectViewModel vm || !vm.Validate())
        {
            return;
        }
        DialogResult = true;
    }
}

/*
 * Binds the delete confirmation to its view model. The confirm handler sets DialogResult to true,
 * which closes the modal window and tells the caller to go ahead with the delete.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.PaymentGateway;

public partial class PaymentGatewayProviderDeleteDialog : ChromelessWindow
{
    public PaymentGatewayProviderDeleteDialog(PaymentGatewayProviderDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

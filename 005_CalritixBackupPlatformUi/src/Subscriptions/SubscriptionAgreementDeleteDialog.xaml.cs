/*
 * Code-behind for a modal window that confirms deleting an agreement version: it binds the given
 * view model and, on confirm, closes with a true result.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionAgreementDeleteDialog : ChromelessWindow
{
    public SubscriptionAgreementDeleteDialog(SubscriptionAgreementDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Code-behind for a read-only window showing an agreement version's text; the close button ends
 * the modal dialog with a true result.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionAgreementViewDialog : ChromelessWindow
{
    public SubscriptionAgreementViewDialog(SubscriptionAgreementViewViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

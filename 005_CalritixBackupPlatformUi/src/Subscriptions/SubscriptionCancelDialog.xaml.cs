/*
 * Code-behind for a modal window that confirms cancelling a subscription: it binds the given view
 * model and closes with true on confirm.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionCancelDialog : ChromelessWindow
{
    public SubscriptionCancelDialog(SubscriptionCancelViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

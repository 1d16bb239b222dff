/*
 * Code-behind for a modal window that confirms deleting a subscription: it binds the given view
 * model and returns true on confirm.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionDeleteDialog : ChromelessWindow
{
    public SubscriptionDeleteDialog(SubscriptionDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Binds the view model; confirming sets DialogResult true, so the ShowDialog caller goes ahead
 * with the permanent deletion.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionPendingDeletionApproveDialog : ChromelessWindow
{
    public SubscriptionPendingDeletionApproveDialog(SubscriptionPendingDeletionApproveViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Confirm closes with DialogResult true only when the view model's Validate accepts the new end
 * date; otherwise the window stays open showing its message.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionRenewDialog : ChromelessWindow
{
    private readonly SubscriptionRenewViewModel viewModel;

    public SubscriptionRenewDialog(SubscriptionRenewViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

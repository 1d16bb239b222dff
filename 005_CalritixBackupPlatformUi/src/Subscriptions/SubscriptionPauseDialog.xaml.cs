/*
 * Confirm reads the view model back from DataContext and closes with DialogResult true only if it
 * is a SubscriptionPauseViewModel whose Validate passes.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionPauseDialog : ChromelessWindow
{
    public SubscriptionPauseDialog(SubscriptionPauseViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (DataContext is not SubscriptionPauseViewModel viewModel || !viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

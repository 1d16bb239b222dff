/*
 * Code-behind for the modal subscription edit window: it keeps a reference to its view model so
 * confirm can validate first, and closes with a true result only when Validate passes.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionEditDialog : ChromelessWindow
{
    private readonly SubscriptionEditViewModel viewModel;

    public SubscriptionEditDialog(SubscriptionEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // On failed validation the window stays open with no dialog result set.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

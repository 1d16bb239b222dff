/*
 * Code-behind for the modal publish window: it binds the given view model and keeps a reference to
 * it, so the confirm click can run validation first and close only on valid input.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionAgreementPublishDialog : ChromelessWindow
{
    private readonly SubscriptionAgreementPublishViewModel viewModel;

    public SubscriptionAgreementPublishDialog(SubscriptionAgreementPublishViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // When validation fails the window stays open and no dialog result is set, so the caller's
        // ShowDialog does not return true.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

/*
 * Hosts the subscription-add form with the injected view model as its DataContext.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionAddDialog : ChromelessWindow
{
    private readonly SubscriptionAddViewModel viewModel;

    public SubscriptionAddDialog(SubscriptionAddViewModel viewModel)
    {
        this.viewModel = viewModel;

        this.InitializeComponent();

        this.DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // If validation fails, the method returns without setting DialogResult, so the window
        // stays open for corrections.
        if (!this.viewModel.Validate())
        {
            return;
        }

        this.DialogResult = true;
    }
}

/*
 * Code-behind for the agreement list window. It binds the view model and registers itself as the
 * owner for child dialogs, and once loaded it triggers the first refresh, resuming on the UI
 * thread.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class SubscriptionAgreementsDialog : ChromelessWindow
{
    private readonly SubscriptionAgreementsViewModel viewModel;

    public SubscriptionAgreementsDialog(SubscriptionAgreementsViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        viewModel.HostWindow = this;
        Loaded += async (_, _) => await viewModel.RefreshAsync().ConfigureAwait(true);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

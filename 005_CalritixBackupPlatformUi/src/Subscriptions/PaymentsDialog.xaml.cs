/*
 * Shows payments for a PaymentsViewModel, passes this window to it as HostWindow, and refreshes
 * the data once the window has loaded, continuing on the UI thread.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public partial class PaymentsDialog : ChromelessWindow
{
    private readonly PaymentsViewModel viewModel;

    public PaymentsDialog(PaymentsViewModel viewModel)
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

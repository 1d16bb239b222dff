/*
 * Hosts the capacity history view model, hands it this window as HostWindow, and loads its data
 * once the window has loaded.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerCapacityHistoryDialog : ChromelessWindow
{
    private readonly StorageServerCapacityHistoryViewModel viewModel;

    public StorageServerCapacityHistoryDialog(StorageServerCapacityHistoryViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        viewModel.HostWindow = this;

        // ConfigureAwait(true) keeps the continuation on the UI thread.
        Loaded += async (_, _) => await viewModel.RefreshAsync().ConfigureAwait(true);
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Code-behind for the activate/deactivate window, with the injected view model as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Calritix.Backup.Platform.Ui.Models;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerStatusDialog : ChromelessWindow
{
    private readonly StorageServerStatusViewModel viewModel;

    public StorageServerStatusDialog(StorageServerStatusViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // A failed check leaves the window open with the view model's message shown; only a
        // passing check sets DialogResult and closes it.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

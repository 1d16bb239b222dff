/*
 * Code-behind for the maintenance-date window: the injected view model becomes its DataContext,
 * Clear empties the date, and Confirm closes with DialogResult true so the caller reads the date
 * afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerMaintenanceDialog : ChromelessWindow
{
    private readonly StorageServerMaintenanceViewModel viewModel;

    public StorageServerMaintenanceDialog(StorageServerMaintenanceViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnClearClick(object sender, RoutedEventArgs e) => viewModel.ClearScheduledDate();

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

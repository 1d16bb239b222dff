/*
 * Binds the given view model; confirming sets DialogResult true, which closes the modal dialog and
 * tells the caller to proceed.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerCapacityDeleteDialog : ChromelessWindow
{
    public StorageServerCapacityDeleteDialog(StorageServerCapacityDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

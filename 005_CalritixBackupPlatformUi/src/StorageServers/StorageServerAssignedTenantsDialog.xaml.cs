/*
 * Shows the given view model as its data context; the close handler sets DialogResult to true,
 * which ends the modal dialog for its ShowDialog caller.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerAssignedTenantsDialog : ChromelessWindow
{
    public StorageServerAssignedTenantsDialog(StorageServerAssignedTenantsViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnCloseClick(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

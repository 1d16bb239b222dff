/*
 * Confirm closes the dialog with DialogResult true only after the view model's Validate passes; on
 * failure the window stays open and ValidationMessage explains why.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerCapacityEditDialog : ChromelessWindow
{
    private readonly StorageServerCapacityEditViewModel viewModel;

    public StorageServerCapacityEditDialog(StorageServerCapacityEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

/*
 * Code-behind of the capacity increase dialog. Confirming runs the view model's Validate and sets
 * DialogResult to true only on success, which closes the modal window. On failure the window stays
 * open and shows the validation message.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerCapacityIncreaseDialog : ChromelessWindow
{
    private readonly StorageServerCapacityIncreaseViewModel viewModel;

    public StorageServerCapacityIncreaseDialog(StorageServerCapacityIncreaseViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

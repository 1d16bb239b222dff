/*
 * Confirmation window for deleting a storage server. It performs no checks, so confirming always
 * closes it with a true result for ShowDialog's caller.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerDeleteDialog : ChromelessWindow
{
    public StorageServerDeleteDialog(StorageServerDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

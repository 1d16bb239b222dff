/*
 * Code-behind for the cancel confirmation window. Confirming sets DialogResult to true, which
 * closes the window and becomes the ShowDialog result.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageMigrations;

public partial class StorageMigrationCancelDialog : ChromelessWindow
{
    public StorageMigrationCancelDialog(StorageMigrationCancelViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

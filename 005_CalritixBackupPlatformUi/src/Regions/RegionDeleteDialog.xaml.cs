/*
 * Confirmation window for deleting a region: it binds the given view model, and clicking confirm
 * sets a true dialog result.
 */
using Syncfusion.Windows.Shared;
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Regions;

public partial class RegionDeleteDialog : ChromelessWindow
{
    public RegionDeleteDialog(RegionDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Shows the machine-delete confirmation bound to its view model; confirm closes with a true
 * DialogResult without any further check.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.TenantMachines;

public partial class TenantMachineDeleteDialog : ChromelessWindow
{
    public TenantMachineDeleteDialog(TenantMachineDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

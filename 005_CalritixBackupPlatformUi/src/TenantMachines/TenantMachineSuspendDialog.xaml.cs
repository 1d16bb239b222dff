/*
 * Shows the activate/suspend confirmation for a machine; confirm closes with a true DialogResult
 * only when the view model's Validate passes, otherwise the window stays open.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.TenantMachines;

public partial class TenantMachineSuspendDialog : ChromelessWindow
{
    private readonly TenantMachineSuspendViewModel viewModel;

    public TenantMachineSuspendDialog(TenantMachineSuspendViewModel viewModel)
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

/*
 * Shows the maintenance-plan cancel confirmation bound to the given view model. Only the confirm
 * button closes it with DialogResult true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.MaintenancePlans;

public partial class PlatformMaintenancePlanCancelDialog : ChromelessWindow
{
    public PlatformMaintenancePlanCancelDialog(PlatformMaintenancePlanCancelViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e) => DialogResult = true;
}

using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.MaintenancePlans;

public partial class PlatformMaintenancePlanEditDialog : ChromelessWindow
{
    public PlatformMaintenancePlanEditDialog(PlatformMaintenancePlanEditViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // Setting DialogResult closes the window and makes ShowDialog return true.
        DialogResult = true;
    }
}

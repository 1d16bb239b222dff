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
        // An invalid form keeps the dialog open with its message, as the sibling dialogs do.
        if (DataContext is PlatformMaintenancePlanEditViewModel { IsValid: false })
        {
            return;
        }

        // Setting DialogResult closes the window and makes ShowDialog return true.
        DialogResult = true;
    }
}

/*
 * Shows the tenant hard-delete confirmation; confirm closes with a true DialogResult only once the
 * typed text matches the tenant title, and otherwise silently leaves the window open.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Tenants;

public partial class TenantHardDeleteDialog : ChromelessWindow
{
    private readonly TenantHardDeleteViewModel viewModel;

    public TenantHardDeleteDialog(TenantHardDeleteViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.IsConfirmed)
        {
            return;
        }

        DialogResult = true;
    }
}

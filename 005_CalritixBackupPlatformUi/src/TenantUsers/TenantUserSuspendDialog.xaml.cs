/*
 * A modal suspend dialog whose data context is the given view model; Confirm closes it with a true
 * result only when the view model's Validate passes.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.TenantUsers;

public partial class TenantUserSuspendDialog : ChromelessWindow
{
    private readonly TenantUserSuspendViewModel viewModel;

    public TenantUserSuspendDialog(TenantUserSuspendViewModel viewModel)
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

        // In WPF, setting DialogResult closes a window opened with ShowDialog; if validation
        // fails, the early return leaves the dialog open.
        DialogResult = true;
    }
}

/*
 * WPF code-behind for the approval dialog. It binds the given view model and closes with a true
 * dialog result when the user confirms.
 */
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Activation;

public partial class ApproveActivationRequestDialog : Syncfusion.Windows.Shared.ChromelessWindow
{
    public ApproveActivationRequestDialog(ApproveActivationRequestViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
        => DialogResult = true;
}

/*
 * Code-behind for a generic confirmation window that binds the given view model and closes with
 * DialogResult true when the user confirms.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Common;

public partial class ConfirmActionDialog : ChromelessWindow
{
    public ConfirmActionDialog(ConfirmActionViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

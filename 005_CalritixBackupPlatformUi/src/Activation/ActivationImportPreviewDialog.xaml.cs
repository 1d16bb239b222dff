/*
 * WPF code-behind for the import preview window. It binds the window to the given view model and
 * closes with a true dialog result on confirm, but only while the view model's CanImport allows
 * it.
 */
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Activation;

public partial class ActivationImportPreviewDialog : Syncfusion.Windows.Shared.ChromelessWindow
{
    private readonly ActivationImportPreviewViewModel viewModel;

    public ActivationImportPreviewDialog(ActivationImportPreviewViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.CanImport)
            return;

        DialogResult = true;
    }
}

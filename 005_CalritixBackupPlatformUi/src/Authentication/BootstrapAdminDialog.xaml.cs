/*
 * Modal dialog for the first administrator's details; it forwards the typed password to the view
 * model and closes with a true result only after validation passes.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Authentication;

public partial class BootstrapAdminDialog : ChromelessWindow
{
    private readonly BootstrapAdminViewModel viewModel;

    public BootstrapAdminDialog(BootstrapAdminViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox passwordBox)
        {
            viewModel.Password = passwordBox.Password;
        }
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // Validate reruns every check, so a failure leaves the dialog open and the view model's
        // message in place.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

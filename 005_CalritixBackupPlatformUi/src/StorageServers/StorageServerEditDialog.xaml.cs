/*
 * Code-behind for the storage server edit form. It keeps the PasswordBox and the view model's
 * SecretKey in step by hand in both directions, and lets the dialog close with a true result only
 * after the view model validates.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public partial class StorageServerEditDialog : ChromelessWindow
{
    private readonly StorageServerEditViewModel viewModel;

    public StorageServerEditDialog(StorageServerEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnDialogLoaded(object sender, RoutedEventArgs e)
    {
        // PasswordBox'ın Password'ü TwoWay bağlanamadığı için (WPF kısıtı)
        // gizli anahtar burada view model'den yüklenir.
        SecretKeyBox.Password = viewModel.SecretKey ?? string.Empty;
    }

    private void OnSecretKeyChanged(object sender, RoutedEventArgs e)
    {
        // Copies every edit of the secret back to the view model, the reverse direction of the
        // load above.
        if (sender is PasswordBox passwordBox)
        {
            viewModel.SecretKey = passwordBox.Password;
        }
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // A failed validation keeps the dialog open so the entered values can be corrected.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

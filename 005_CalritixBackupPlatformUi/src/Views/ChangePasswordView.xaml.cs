using Calritix.Backup.Platform.Ui.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Change-password page — local password replacement using the current password for verification.
/// </summary>
public partial class ChangePasswordView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ChangePasswordView"/> class.
    /// </summary>
    public ChangePasswordView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// PasswordBox.Password cannot be bound, so each change is copied into the view model by hand.
    /// Nothing happens if the DataContext is not a ChangePasswordViewModel.
    /// </summary>
    private void OnCurrentPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ChangePasswordViewModel v && sender is PasswordBox pb)
        {
            v.CurrentPassword = pb.Password;
        }
    }

    private void OnNewPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ChangePasswordViewModel v && sender is PasswordBox pb)
        {
            v.NewPassword = pb.Password;
        }
    }

    private void OnConfirmNewPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ChangePasswordViewModel v && sender is PasswordBox pb)
        {
            v.ConfirmNewPassword = pb.Password;
        }
    }
}

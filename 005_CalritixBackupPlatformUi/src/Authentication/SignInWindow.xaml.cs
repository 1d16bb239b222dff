/*
 * Code-behind for the sign-in window. It binds the view model, closes with true on SignInSucceeded
 * and with false on ExitRequested. When the window loads, it asks the bootstrap client whether a
 * first platform user is needed. If so, it offers to create an administrator through a themed
 * modal dialog and sends the entered email, password and display name to the client; if the offer
 * is declined, it exits. The PasswordBox value is pushed into the view model by hand in
 * OnPasswordChanged, and Enter anywhere in the window runs the sign-in command when it can
 * execute.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.MessageBox.Ui;

namespace Calritix.Backup.Platform.Ui.Authentication;

public partial class SignInWindow : Syncfusion.Windows.Shared.ChromelessWindow
{
    private readonly SignInViewModel viewModel;
    private readonly IPlatformBootstrapClient bootstrapClient;
    private readonly Func<BootstrapAdminDialog> bootstrapAdminDialogFactory;
    private readonly WindowThemeManager themeManager;

    public SignInWindow(
        SignInViewModel viewModel,
        IPlatformBootstrapClient bootstrapClient,
        Func<BootstrapAdminDialog> bootstrapAdminDialogFactory,
        WindowThemeManager themeManager)
    {
        this.viewModel = viewModel;
        this.bootstrapClient = bootstrapClient;
        this.bootstrapAdminDialogFactory = bootstrapAdminDialogFactory;
        this.themeManager = themeManager;

        InitializeComponent();

        DataContext = viewModel;
        LogoImage.Source = AppIconImageSource.Large();

        this.viewModel.SignInSucceeded += OnSignInSucceeded;
        this.viewModel.ExitRequested += OnExitRequested;

        Loaded += SignInWindow_Loaded;
    }

    /// <summary>
    /// Async void because it is an event handler; the awaited method catches its own exceptions and
    /// shows them in a message box.
    /// </summary>
    private async void SignInWindow_Loaded(object sender, RoutedEventArgs e)
    {
        await EnsureAdminUserExistsIfNeededAsync();
    }

    private async Task EnsureAdminUserExistsIfNeededAsync()
    {
        try
        {
            // When no bootstrap is needed, the method returns without any prompt and normal
            // sign-in proceeds.
            bool needsBootstrap = await bootstrapClient.NeedsBootstrapAsync();
            if (!needsBootstrap)
                return;

            var result = AppMessageBox.Show(
                "Sistemde hiç platform kullanıcısı bulunamadı.\n\n" +
                "Yönetici kullanıcısı oluşturulsun mu?",
                "İlk Kurulum",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                var dialog = bootstrapAdminDialogFactory();
                // Theme and owner are set before ShowDialog, so the dialog opens already styled
                // and modal over this window.
                themeManager.ApplyCurrent(dialog);
                dialog.Owner = this;
                
                // The cast assumes the factory sets a BootstrapAdminViewModel as DataContext;
                // otherwise the InvalidCastException lands in the outer catch.
                var vm = (BootstrapAdminViewModel)dialog.DataContext;
                bool? dialogResult = dialog.ShowDialog();
                
                if (dialogResult == true)
                {
                    try
                    {
                        // A null password is sent as an empty string.
                        await bootstrapClient.CreateFirstAdminAsync(
                            vm.EmailAddress,
                            vm.Password ?? string.Empty,
                            vm.DisplayName);

                        AppMessageBox.Show(
                            "Yönetici kullanıcısı oluşturuldu. Şimdi giriş yapabilirsiniz.",
                            "İlk Kurulum",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                    catch (InvalidOperationException ex)
                    {
                        AppMessageBox.Show(
                            ex.Message,
                            "Hata",
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                }
            }
            else
            {
                // User chose "No" - exit the application
                OnExitRequested(this, EventArgs.Empty);
            }
        }
        catch (Exception ex)
        {
            AppMessageBox.Show(
                ex.Message,
                "Hata",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    private void OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox p)
        {
            viewModel.Password = p.Password;
        }
    }

    /// <summary>
    /// Enter is marked handled even when the command cannot execute, so the key does not reach the
    /// focused control.
    /// </summary>
    private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
            return;

        if (viewModel.SignInCommand.CanExecute(null))
            viewModel.SignInCommand.Execute(null);

        e.Handled = true;
    }

    private void OnSignInSucceeded(object? sender, EventArgs e)
    {
        DialogResult = true;
    }

    /// <summary>
    /// Shared by the view model's exit request and by declining admin creation on first start.
    /// </summary>
    private void OnExitRequested(object? sender, EventArgs e)
    {
        DialogResult = false;
        Close();
    }
}

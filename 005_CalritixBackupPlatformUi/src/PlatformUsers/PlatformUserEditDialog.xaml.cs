/*
 * Code-behind for the add/edit user window. It binds the given view model and feeds it the
 * password text. It closes with a true result only after the view model's Validate passes.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.PlatformUsers;

/// <summary>Platform kullanicisi ve rollerini eklemek/duzenlemek icin dialog.</summary>
public partial class PlatformUserEditDialog : ChromelessWindow
{
    private readonly PlatformUserEditViewModel viewModel;

    public PlatformUserEditDialog(PlatformUserEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// WPF's PasswordBox.Password cannot be data-bound, so every change is copied into the view
    /// model by hand.
    /// </summary>
    private void OnInitialPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (sender is PasswordBox box)
        {
            viewModel.InitialPassword = box.Password;
        }
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // A failed check returns early, so the window stays open for correction.
        if (!viewModel.Validate()) return;
        DialogResult = true;
    }
}

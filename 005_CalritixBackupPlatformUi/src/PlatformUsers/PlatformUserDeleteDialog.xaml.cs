/*
 * Code-behind for a modal delete confirmation window. It binds the given view model, and its
 * confirm handler closes the window with DialogResult true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.PlatformUsers;

/// <summary>Kullaniciyi silmeyi kalici kayit silmesi olarak teyit dialogu.</summary>
public partial class PlatformUserDeleteDialog : ChromelessWindow
{
    public PlatformUserDeleteDialog(PlatformUserDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e) => DialogResult = true;
}

/*
 * Confirmation window bound to the given view model. Confirming sets DialogResult to true, which
 * closes the window and makes ShowDialog return true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// Şehir/il kalıcı silme onay diyaloğu.
/// </summary>
public partial class ProvinceDeleteDialog : ChromelessWindow
{
    public ProvinceDeleteDialog(ProvinceDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

/*
 * Confirmation window bound to the given view model. Confirming sets DialogResult to true, which
 * closes the window and makes ShowDialog return true.
 */
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// Ülke kalıcı silme onay diyaloğu.
/// </summary>
public partial class CountryDeleteDialog : ChromelessWindow
{
    public CountryDeleteDialog(CountryDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

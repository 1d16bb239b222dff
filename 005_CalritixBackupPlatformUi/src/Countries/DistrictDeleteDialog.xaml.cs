using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// İlçe kalıcı silme onay diyaloğu (<c>ProvinceDeleteDialog</c> ile aynı kalıp).
/// </summary>
public partial class DistrictDeleteDialog : ChromelessWindow
{
    public DistrictDeleteDialog(DistrictDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Confirming only closes the dialog with a true result; the caller does the delete.
    /// </summary>
    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

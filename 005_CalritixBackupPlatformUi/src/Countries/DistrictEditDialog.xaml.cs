using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// İlçe ekleme/düzenleme diyaloğu (<c>ProvinceEditDialog</c> ile aynı kalıp).
/// Onay yalnız doğrulama geçerse pencereyi kapatır.
/// </summary>
public partial class DistrictEditDialog : ChromelessWindow
{
    private readonly DistrictEditViewModel viewModel;

    public DistrictEditDialog(DistrictEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // The caller sets DialogTitle after construction, so the title is taken when the window opens.
        Loaded += (_, _) => Title = viewModel.DialogTitle;
    }

    /// <summary>
    /// The dialog closes only when the name is not blank; otherwise it stays open with the message
    /// visible.
    /// </summary>
    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

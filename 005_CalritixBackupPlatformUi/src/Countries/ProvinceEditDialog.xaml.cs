using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// Şehir/il ekleme/düzenleme diyaloğu. Onay yalnız doğrulama geçerse pencereyi
/// kapatır.
/// </summary>
public partial class ProvinceEditDialog : ChromelessWindow
{
    private readonly ProvinceEditViewModel viewModel;

    public ProvinceEditDialog(ProvinceEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // The caller sets DialogTitle after construction, so the title is taken when the window opens.
        Loaded += (_, _) => Title = viewModel.DialogTitle;
    }

    /// <summary>
    /// Keeps the window open while validation fails; otherwise closes it with a true result.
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

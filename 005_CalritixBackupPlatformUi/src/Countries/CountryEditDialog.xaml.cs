using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// Ülke ekleme/düzenleme diyaloğu. Onay yalnız doğrulama geçerse pencereyi kapatır.
/// </summary>
public partial class CountryEditDialog : ChromelessWindow
{
    private readonly CountryEditViewModel viewModel;

    public CountryEditDialog(CountryEditViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // The caller sets DialogTitle after construction, so the title is taken when the window opens.
        Loaded += (_, _) => Title = viewModel.DialogTitle;
    }

    /// <summary>
    /// Invalid input leaves the window open; the validation message is shown through the bound view
    /// model.
    /// </summary>
    private void OnConfirmClick(object sender, System.Windows.RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        // A true DialogResult closes the modal window and tells the caller to save.
        DialogResult = true;
    }
}

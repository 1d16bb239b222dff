using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Kiracı ekleme/düzenleme penceresi.
/// </summary>
public partial class TenantEditDialog : ChromelessWindow
{
    private readonly TenantEditViewModel viewModel;

    public TenantEditDialog(TenantEditViewModel viewModel)
    {
        // Kept in a field so the confirm handler can validate without going through DataContext.
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// The dialog stays open while validation fails, so ShowDialog returns true only for a valid
    /// form.
    /// </summary>
    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

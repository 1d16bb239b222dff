/*
 * Shows the tenant status dialog bound to its view model and closes it as confirmed only when the
 * view model's Validate passes.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Kiracıyı gerekçe ve notla aktif/pasif yapma penceresi.
/// </summary>
public partial class TenantDeactivateDialog : ChromelessWindow
{
    private readonly TenantDeactivateViewModel viewModel;

    public TenantDeactivateDialog(TenantDeactivateViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // A failing check leaves the window open with the view model's message set.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Tenants;

/// <summary>
/// Kiracıya aktivasyon belgesi üretme penceresi.
/// </summary>
public partial class TenantActivationIssueDialog : ChromelessWindow
{
    private readonly TenantActivationIssueViewModel viewModel;

    public TenantActivationIssueDialog(TenantActivationIssueViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// The dialog closes as confirmed only once a product is chosen.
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

namespace Calritix.Backup.Platform.Ui.Products;

using System.Windows;
using Syncfusion.Windows.Shared;

/// <summary>
/// Modal dialog for adding a NEW price entry to a product (saved as a new pricing history row
/// with EffectiveFrom; the previous entry is automatically closed by the server).
/// </summary>
public partial class ProductPriceAddDialog : ChromelessWindow
{
    private readonly ProductPriceAddViewModel viewModel;

    public ProductPriceAddDialog(ProductPriceAddViewModel viewModel)
    {
        this.viewModel = viewModel;
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    /// <summary>
    /// Validate reruns every rule so the current message shows, and on failure the dialog stays
    /// open. Setting DialogResult closes it.
    /// </summary>
    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!this.viewModel.Validate())
        {
            return;
        }

        this.DialogResult = true;
    }
}

namespace Calritix.Backup.Platform.Ui.Products;

using System.Windows;
using Syncfusion.Windows.Shared;

/// <summary>
/// Modal dialog asking the admin to confirm deletion of a selected price entry. On confirmation,
/// <see cref="Window.DialogResult"/> is set to true.
/// </summary>
public partial class ProductPriceDeleteDialog : ChromelessWindow
{
    public ProductPriceDeleteDialog(ProductPriceDeleteViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // No validation. Any other way of closing leaves ShowDialog not true, so only this click
        // confirms deletion.
        this.DialogResult = true;
    }
}

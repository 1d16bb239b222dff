/*
 * Code-behind for a delete-confirmation window that binds the given ProductDeleteViewModel and
 * closes with DialogResult true when confirm is clicked.
 */
using System.Windows;
using Syncfusion.SfSkinManager;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

public partial class ProductDeleteDialog : ChromelessWindow
{
    public ProductDeleteDialog(ProductDeleteViewModel viewModel)
    {
        this.InitializeComponent();
        this.DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e) => this.DialogResult = true;

}

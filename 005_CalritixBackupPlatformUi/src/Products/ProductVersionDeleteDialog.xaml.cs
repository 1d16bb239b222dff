/*
 * Code-behind for the version delete confirmation window. It binds the given view model, and the
 * confirm handler closes the window with DialogResult true.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Versiyonu silmeyi kalici kayit silmesi olarak teyit dialogu.</summary>
public partial class ProductVersionDeleteDialog : ChromelessWindow
{
    public ProductVersionDeleteDialog(ProductVersionDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e) => DialogResult = true;
}

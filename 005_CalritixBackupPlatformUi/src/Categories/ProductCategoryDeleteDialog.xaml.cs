/*
 * Code-behind for a delete confirmation window: it binds the given view model as DataContext and
 * closes with DialogResult true when the user confirms.
 */
using Syncfusion.Windows.Shared;
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Categories;

public partial class ProductCategoryDeleteDialog : ChromelessWindow
{
    public ProductCategoryDeleteDialog(ProductCategoryDeleteViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// When the window was opened with ShowDialog, setting DialogResult closes it and makes
    /// ShowDialog return true.
    /// </summary>
    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

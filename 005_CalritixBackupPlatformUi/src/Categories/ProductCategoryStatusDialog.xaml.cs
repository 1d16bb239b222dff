/*
 * Code-behind for the category status window. It binds the given view model and, on confirm, sets
 * DialogResult true only when the view model's Validate returns true; otherwise the window stays
 * open.
 */
using Syncfusion.Windows.Shared;
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Categories;

public partial class ProductCategoryStatusDialog : ChromelessWindow
{
    private readonly ProductCategoryStatusViewModel viewModel;

    public ProductCategoryStatusDialog(ProductCategoryStatusViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate())
            return;

        DialogResult = true;
    }
}

/*
 * Code-behind for the category edit window. It binds the supplied view model and accepts only
 * after that view model's Validate check passes.
 */
using Syncfusion.Windows.Shared;
using System.Windows;

namespace Calritix.Backup.Platform.Ui.Categories;

public partial class ProductCategoryEditDialog : ChromelessWindow
{
    private readonly ProductCategoryEditViewModel viewModel;

    public ProductCategoryEditDialog(ProductCategoryEditViewModel viewModel)
    {
        // Stored before InitializeComponent so the confirm handler can reach the same instance
        // that becomes the DataContext.
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        // On a failed check the handler returns early and the window stays open.
        if (!viewModel.Validate())
            return;

        DialogResult = true;
    }
}

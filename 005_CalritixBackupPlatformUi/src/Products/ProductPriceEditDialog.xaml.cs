/*
 * Code-behind for the price edit window: it binds the window to the supplied view model and closes
 * with a true result only when that view model's Validate reports the form valid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;

using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

public partial class ProductPriceEditDialog : ChromelessWindow
{
    private readonly ProductPriceEditViewModel viewModel;

    public ProductPriceEditDialog(
        ProductPriceEditViewModel viewModel)
    {
        this.viewModel = viewModel;

        InitializeComponent();

        DataContext = viewModel;
    }

    private void OnConfirmClick(
        object sender,
        RoutedEventArgs e)
    {
        // An invalid form leaves the window open with DialogResult unset, so the validation
        // message stays on screen for correction.
        if (!viewModel.Validate())
        {
            return;
        }

        DialogResult = true;
    }
}

/*
 * Code-behind for the product activation window: it binds the given view model and closes with a
 * true result when the confirm button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;

using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

public partial class ProductStatusDialog : ChromelessWindow
{
    public ProductStatusDialog(
        ProductStatusViewModel viewModel)
    {
        InitializeComponent();

        DataContext = viewModel;
    }

    private void OnConfirmClick(
        object sender,
        RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

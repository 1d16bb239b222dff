/*
 * Code-behind for the price list window. It binds the view model and registers itself as
 * HostWindow so child dialogs are owned by it. It loads the prices once the window has loaded and
 * closes with a true result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;

using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

public partial class ProductPricesDialog : ChromelessWindow
{
    private readonly ProductPricesViewModel viewModel;

    public ProductPricesDialog(
        ProductPricesViewModel viewModel)
    {
        this.viewModel = viewModel;

        InitializeComponent();

        DataContext = viewModel;
        viewModel.HostWindow = this;

        // ConfigureAwait(true) keeps the continuation on the UI thread that owns the bound Prices
        // collection.
        Loaded += async (_, _) => await viewModel.RefreshAsync().ConfigureAwait(true);
    }

    private void OnCloseClick(
        object sender,
        RoutedEventArgs e)
    {
        DialogResult = true;
    }
}

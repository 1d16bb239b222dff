/*
 * Hosts the version list. It registers itself as the view model's HostWindow so that child dialogs
 * get it as their owner, and it loads the list once the window has loaded.
 */
using System;
using System.Windows;
using Calritix.Platform.Common.Mvvm;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Bir urunun versiyonlarini listeleyen ve yeni versiyon yayinlatan dialog.</summary>
public partial class ProductVersionsDialog : ChromelessWindow
{
    private readonly ProductVersionsViewModel viewModel;

    public ProductVersionsDialog(ProductVersionsViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        viewModel.HostWindow = this;

        // Loading waits for the Loaded event, so ProductId must be set on the view model before
        // the window is shown.
        Loaded += async (_, _) => await viewModel.RefreshAsync();
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => DialogResult = true;
}

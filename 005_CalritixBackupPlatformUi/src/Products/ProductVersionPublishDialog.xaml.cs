/*
 * Code-behind for the publish-version window. It binds the given view model, and the confirm
 * handler sets DialogResult true only after Validate passes, so an empty version number keeps the
 * window open.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Yeni bir urun versiyonu yayinlamak icin versiyon numarasi + surum notu dialogu.</summary>
public partial class ProductVersionPublishDialog : ChromelessWindow
{
    private readonly ProductVersionPublishViewModel viewModel;

    public ProductVersionPublishDialog(ProductVersionPublishViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
    }

    private void OnConfirmClick(object sender, RoutedEventArgs e)
    {
        if (!viewModel.Validate()) return;
        DialogResult = true;
    }
}

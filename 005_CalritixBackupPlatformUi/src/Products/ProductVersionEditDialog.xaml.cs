/*
 * Code-behind for the version edit window. The confirm handler closes it with DialogResult true
 * only when the view model's Validate succeeds; otherwise the window stays open showing the
 * validation message.
 */
using System.Windows;
using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Mevcut bir versiyonun versiyon numarasi ve release note'unu duzenleme dialogu.</summary>
public partial class ProductVersionEditDialog : ChromelessWindow
{
    private readonly ProductVersionEditViewModel viewModel;

    public ProductVersionEditDialog(ProductVersionEditViewModel viewModel)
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

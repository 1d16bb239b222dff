using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;

using Syncfusion.Windows.Shared;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>
/// "Evet/Hayır" yes/no confirmation step shown before a price is added, updated or
/// taken out of use. "ShowDialog() == true" confirms.
/// </summary>
public partial class ProductSaveConfirmationDialog : ChromelessWindow
{
    /// <summary>
    /// No confirm step of its own: header and message are set on the view model by the caller
    /// before ShowDialog.
    /// </summary>
    public ProductSaveConfirmationDialog(ProductSaveConfirmationViewModel viewModel)
    {
        InitializeComponent();

        DataContext = viewModel;
    }

    private void OnConfirmClick(
        object sender,
        RoutedEventArgs e)
    {
        // A true result means "Evet". Closing the window any other way leaves the result not true,
        // which callers treat as cancel.
        DialogResult = true;
    }
}

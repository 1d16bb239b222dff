using System.Windows.Controls;

namespace Calritix.Backup.Platform.Ui.Views;

/// <summary>
/// Ürünler alanı.
/// </summary>
public partial class ProductsView : UserControl
{
    /// <summary>
    /// Ürünler görünümü.
    /// </summary>
    public ProductsView() => InitializeComponent();
}

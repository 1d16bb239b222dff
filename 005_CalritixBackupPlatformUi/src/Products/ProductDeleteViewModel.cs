using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductDeleteViewModel : ViewModelBase
{
    public string ProductName { get; set; } = string.Empty;

    /// <summary>
    /// The product name is inserted as given; an empty name yields a pair of empty quotes in the
    /// header.
    /// </summary>
    public string HeaderText => "'" + this.ProductName + "' uygulamasını KALICI olarak silmek üzeresiniz";
}

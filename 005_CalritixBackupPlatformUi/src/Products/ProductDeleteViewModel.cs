/*
 * Holds the product name shown in the delete dialog and builds the warning header text from it.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductDeleteViewModel : ViewModelBase
{
    private string productName = string.Empty;

    public string ProductName
    {
        get => this.productName;
        set
        {
            if (this.SetProperty(ref this.productName, value))
            {
                // HeaderText has no backing field, so its change is raised here whenever
                // ProductName actually changes.
                this.OnPropertyChanged(nameof(this.HeaderText));
            }
        }
    }

    public string HeaderText => "'" + this.ProductName + "' uygulamasını KALICI olarak silmek üzeresiniz";
}

using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Categories;

public sealed class ProductCategoryDeleteViewModel : ViewModelBase
{
    private string categoryName = string.Empty;

    public string CategoryName
    {
        get => categoryName;
        set
        {
            if (SetProperty(ref categoryName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>
    /// Recomputed on each read; the CategoryName setter raises its change notification.
    /// </summary>
    public string HeaderText => $"'{CategoryName}' kategorisini KALICI olarak silmek üzeresiniz";
}

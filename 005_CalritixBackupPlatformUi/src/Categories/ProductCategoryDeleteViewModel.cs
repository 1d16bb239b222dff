using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Categories;

public sealed class ProductCategoryDeleteViewModel : ViewModelBase
{
    public string CategoryName { get; set; } = string.Empty;

    /// <summary>
    /// Recomputed on each read; no change notification is raised when CategoryName changes.
    /// </summary>
    public string HeaderText => $"'{CategoryName}' kategorisini KALICI olarak silmek üzeresiniz";
}

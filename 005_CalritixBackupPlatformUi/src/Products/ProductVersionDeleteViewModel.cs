using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Versiyon silme teyit diyalogunun ViewModel'i (kalici kayit silme).</summary>
public sealed class ProductVersionDeleteViewModel : ViewModelBase
{
    /// <summary>
    /// Set by the caller before ShowDialog; HeaderText is computed on read and raises no change
    /// notification.
    /// </summary>
    public string VersionNumber { get; set; } = string.Empty;

    /// <summary>Diyalog basligi ("'<v>' versiyonunu kalici olarak silmek uzeresiniz").</summary>
    public string HeaderText => $"'{VersionNumber}' versiyonunu KALICI olarak silmek üzeresiniz";
}

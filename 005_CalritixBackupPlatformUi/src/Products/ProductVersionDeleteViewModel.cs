using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>Versiyon silme teyit diyalogunun ViewModel'i (kalici kayit silme).</summary>
public sealed class ProductVersionDeleteViewModel : ViewModelBase
{
    private string versionNumber = string.Empty;

    /// <summary>
    /// Set by the caller before ShowDialog; HeaderText is computed on read and re-announced here.
    /// </summary>
    public string VersionNumber
    {
        get => versionNumber;
        set
        {
            if (SetProperty(ref versionNumber, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>Diyalog basligi ("'<v>' versiyonunu kalici olarak silmek uzeresiniz").</summary>
    public string HeaderText => $"'{VersionNumber}' versiyonunu KALICI olarak silmek üzeresiniz";
}

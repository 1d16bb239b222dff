using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// Şehir/il silme onay diyaloğunun ViewModel'i; HeaderText şehir/il ismiyle kurulur.
/// </summary>
public sealed class ProvinceDeleteViewModel : ViewModelBase
{
    public string ProvinceName { get; set; } = string.Empty;

    /// <summary>
    /// Built from ProvinceName, which must be set before the dialog is displayed.
    /// </summary>
    public string HeaderText => $"'{ProvinceName}' şehrini/ilini KALICI olarak silmek üzeresiniz";
}

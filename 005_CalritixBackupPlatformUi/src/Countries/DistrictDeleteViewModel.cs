using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// İlçe silme onay diyaloğunun ViewModel'i; HeaderText ilçe ismiyle kurulur.
/// </summary>
public sealed class DistrictDeleteViewModel : ViewModelBase
{
    public string DistrictName { get; set; } = string.Empty;

    /// <summary>
    /// Read once when the header is built; DistrictsViewModel sets DistrictName before ShowDialog.
    /// </summary>
    public string HeaderText => $"'{DistrictName}' ilçesini KALICI olarak silmek üzeresiniz";
}

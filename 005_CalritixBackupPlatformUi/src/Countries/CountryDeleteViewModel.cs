/*
 * Supplies the text for a country delete confirmation. HeaderText is rebuilt from CountryName on
 * each read, and CountryName raises no change notification.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>Ülke silme onay diyaloğunun ViewModel'i.</summary>
public sealed class CountryDeleteViewModel : ViewModelBase
{
    public string CountryName { get; set; } = string.Empty;

    public string HeaderText => $"'{CountryName}' ülkesini KALICI olarak silmek üzeresiniz";
}

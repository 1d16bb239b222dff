/*
 * Country display row with its ISO codes, province count and active state.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CountryRow
{
    public required string CountryId { get; init; }
    public required string Iso2Code { get; init; }
    public string? Iso3Code { get; init; }
    public required string Name { get; init; }
    public bool IsActive { get; init; }
    public int ProvinceCount { get; init; }
    /// <summary>
    /// "Aktif" when active, otherwise "Pasif".
    /// </summary>
    public string StatusText => IsActive ? "Aktif" : "Pasif";
}

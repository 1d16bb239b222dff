/*
 * Holds one district as a grid row with string identifiers, and StatusText turns the IsActive flag
 * into the Turkish label shown.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform DataGrid'inde gösterilen ilçe satırı.
/// </summary>
public sealed class DistrictRow
{
    public required string DistrictId { get; init; }

    public required string ProvinceId { get; init; }

    public required string Name { get; init; }

    public bool IsActive { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";
}

/*
 * Display row for a province under a country, with its district count and active state rendered as
 * Aktif or Pasif.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProvinceRow
{
    public required string ProvinceId { get; init; }

    public required string CountryId { get; init; }

    public string? Code { get; init; }

    public required string Name { get; init; }

    public bool IsActive { get; init; }

    public int DistrictCount { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";
}

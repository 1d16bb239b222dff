/*
 * Display row for a region with its location, active state and counts of storage servers and
 * tenants.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class RegionRow
{
    public required string RegionId { get; init; }

    public required string Name { get; init; }

    public string? Code { get; init; }

    public required string CountryId { get; init; }

    public required string CountryName { get; init; }

    public string? ProvinceId { get; init; }

    public string? ProvinceName { get; init; }

    public bool IsActive { get; init; }

    public int StorageServerCount { get; init; }

    public int TenantCount { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";

    /// <summary>
    /// A null, empty or whitespace province name shows the country alone; otherwise the text reads
    /// province, comma and space, then country.
    /// </summary>
    public string LocationDisplay =>
        string.IsNullOrWhiteSpace(ProvinceName)
            ? CountryName
            : ProvinceName + ", " + CountryName;
}

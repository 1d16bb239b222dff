/*
 * Models a geographic region tied to a country and, optionally, a province, with a name, an
 * optional code, an active flag and a fixed creation time. Register creates it active, turning a
 * blank code into null and trimming a real one. UpdateLocation and SetActive change it afterwards,
 * while CreatedAtUtc never changes.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Geography;

namespace Calritix.Backup.Platform.Domain.Regions;

public sealed class Region : Entity<RegionId>
{
    private Region(
        RegionId id,
        string name,
        string? code,
        CountryId countryId,
        ProvinceId? provinceId,
        bool isActive,
        DateTimeOffset createdAtUtc)
        : base(id)
    {
        Name = name;
        Code = code;
        CountryId = countryId;
        ProvinceId = provinceId;
        IsActive = isActive;
        CreatedAtUtc = createdAtUtc;
    }

    public string Name { get; private set; }

    /// <summary>
    /// Bölgenin opsiyonel kodu; bos ise null.
    /// </summary>
    public string? Code { get; private set; }

    /// <summary>
    /// Bölgenin konumlandığı ulke.
    /// </summary>
    public CountryId CountryId { get; private set; }

    /// <summary>
    /// Ulkenin belirli bir ili olan bolge icin foreign anahtarı. Kök bölge
    /// (bütün ulke) icin null.
    /// </summary>
    public ProvinceId? ProvinceId { get; private set; }

    public bool IsActive { get; private set; }

    public DateTimeOffset CreatedAtUtc { get; }

    public static Region Register(
        string name,
        string? code,
        CountryId countryId,
        ProvinceId? provinceId,
        DateTimeOffset createdAtUtc)
    {
        return new Region(
            RegionId.New(),
            Guard.NotEmpty(name, nameof(name)),
            string.IsNullOrWhiteSpace(code) ? null : code.Trim(),
            countryId,
            provinceId,
            isActive: true,
            createdAtUtc);
    }

    /// <summary>
    /// Replaces name, code, country and province together, so a caller must pass the current values
    /// for anything it means to keep. Passing null for the province makes the region cover the
    /// whole country. The creation time and active flag are not touched.
    /// </summary>
    public void UpdateLocation(string name, string? code, CountryId countryId, ProvinceId? provinceId)
    {
        Name = Guard.NotEmpty(name, nameof(name));
        Code = string.IsNullOrWhiteSpace(code) ? null : code.Trim();
        CountryId = countryId;
        ProvinceId = provinceId;
    }

    /// <summary>
    /// Unlike ProductCategory.ChangeStatus, this setter accepts the current value again without
    /// complaint and keeps no history.
    /// </summary>
    public void SetActive(bool isActive) => IsActive = isActive;
}

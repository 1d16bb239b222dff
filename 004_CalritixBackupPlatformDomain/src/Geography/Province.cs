/*
 * Models a province within a country as an entity keyed by a fresh random ProvinceId. Register
 * creates it active, and afterwards only UpdateDefinition and SetActive change its state, because
 * every setter is private.
 */
using System;
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Geography;

public sealed class Province : Entity<ProvinceId>
{
    private Province(ProvinceId id, CountryId countryId, string code, string name, bool isActive, DateTimeOffset createdAtUtc)
        : base(id)
    {
        CountryId = countryId;
        Code = code;
        Name = name;
        IsActive = isActive;
        CreatedAtUtc = createdAtUtc;
    }

    public CountryId CountryId { get; private set; }
    public string Code { get; private set; }
    public string Name { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset CreatedAtUtc { get; }

    /// <summary>
    /// A whitespace-only code such as "  " is stored as null, while " ON " is stored trimmed as
    /// "ON".
    /// </summary>
    public static Province Register(CountryId countryId, string code, string name, DateTimeOffset createdAtUtc)
        => new(ProvinceId.New(), countryId, string.IsNullOrWhiteSpace(code) ? null : code.Trim(), Guard.NotEmpty(name, nameof(name)), true, createdAtUtc);

    /// <summary>
    /// The name goes through Guard.NotEmpty before the code gets the same blank-to-null and trim
    /// handling as Register.
    /// </summary>
    public void UpdateDefinition(string code, string name)
    {
        Name = Guard.NotEmpty(name, nameof(name));
        Code = string.IsNullOrWhiteSpace(code) ? null : code.Trim();
    }

    public void SetActive(bool isActive) => IsActive = isActive;
}

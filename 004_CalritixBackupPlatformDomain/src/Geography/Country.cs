/*
 * Keeps a catalog record for a country, with a two-letter code that is upper-cased and
 * length-checked, an optional three-letter code that is trimmed and upper-cased or dropped to
 * null, a name and an active flag. Register and UpdateDefinition both pass the two-letter code
 * through NormalizeIso2, so the same rule holds however the code is set. SetActive turns the
 * record on or off without touching its definition.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Geography;

/// <summary>
/// Operatörün korumakta olduğu ülke sözlüğü kaydı.
/// <see cref="District"/> gibi platform seviyesinde yönetilen bir katalog kaydıdır.
/// </summary>
public sealed class Country : Entity<CountryId>
{
    /// <summary>
    /// The constructor is private, so Register is the only way shown to build a country, and every
    /// new record passes normalization.
    /// </summary>
    private Country(CountryId id, string iso2Code, string? iso3Code, string name, bool isActive, DateTimeOffset createdAtUtc)
        : base(id)
    {
        Iso2Code = iso2Code;
        Iso3Code = iso3Code;
        Name = name;
        IsActive = isActive;
        CreatedAtUtc = createdAtUtc;
    }

    /// <summary>ISO 3166-1 alfa-2 (örn. "TR", "US") - büyük harfe normalleştirilir.</summary>
    public string Iso2Code { get; private set; }
    public string? Iso3Code { get; private set; }
    public string Name { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset CreatedAtUtc { get; }

    /// <summary>
    /// Example: ("tr", " tur ", "Türkiye", t) gives Iso2Code "TR", Iso3Code "TUR", IsActive true
    /// and a fresh id. A blank or whitespace three-letter code is stored as null.
    /// </summary>
    public static Country Register(string iso2Code, string? iso3Code, string name, DateTimeOffset createdAtUtc) =>
        new(
            CountryId.New(),
            NormalizeIso2(iso2Code),
            string.IsNullOrWhiteSpace(iso3Code) ? null : iso3Code.Trim().ToUpperInvariant(),
            Guard.NotEmpty(name, nameof(name)),
            isActive: true,
            createdAtUtc);

    public void UpdateDefinition(string iso2Code, string? iso3Code, string name)
    {
        // Both checks run into locals before any property is assigned, so a rejected code or name
        // leaves the record unchanged.
        var validIso2 = NormalizeIso2(iso2Code);
        var validName = Guard.NotEmpty(name, nameof(name));
        Iso2Code = validIso2;
        Iso3Code = string.IsNullOrWhiteSpace(iso3Code) ? null : iso3Code.Trim().ToUpperInvariant();
        Name = validName;
    }

    public void SetActive(bool isActive) => IsActive = isActive;

    private static string NormalizeIso2(string iso2Code)
    {
        var normalized = Guard.NotEmpty(iso2Code, nameof(iso2Code)).ToUpperInvariant();

        // The length is checked after upper-casing: "tr" passes as "TR", while "t" or "tur"
        // throws.
        if (normalized.Length != 2)
        {
            throw new DomainException("Ülke kodu tam olarak 2 harf olmalı (ISO 3166-1 alpha-2, örn. TR, US).");
        }

        return normalized;
    }
}

/// <summary>
/// Wraps a Guid. New draws a random Guid, and ToString prints the bare Guid text.
/// </summary>
public readonly record struct CountryId(Guid Value)
{
    public static CountryId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

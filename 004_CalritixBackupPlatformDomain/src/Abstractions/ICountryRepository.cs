/*
 * Declares storage for countries, with an optional active-only listing, a lookup by two-letter ISO
 * code, and deletion of a loaded country.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Geography;

public interface ICountryRepository : IRepository<Country, CountryId>
{
    Task<IReadOnlyCollection<Country>> ListAsync(
        bool onlyActive = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null when no country has the given code.
    /// </summary>
    Task<Country?> FindByIso2CodeAsync(string iso2Code, CancellationToken cancellationToken = default);

    Task DeleteAsync(Country country, CancellationToken cancellationToken = default);
}

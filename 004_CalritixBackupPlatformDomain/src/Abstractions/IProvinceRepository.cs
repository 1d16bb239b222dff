/*
 * Province data access keyed by country: list a country's provinces, optionally only active ones,
 * count provinces for every country in one call, and delete a province.
 */
using Calritix.Backup.Platform.Domain.Geography;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IProvinceRepository : IRepository<Province, ProvinceId>
{
    Task<IReadOnlyCollection<Province>> ListByCountryAsync(
        CountryId countryId, bool onlyActive = false
        , CancellationToken cancellationToken = default
    );

    Task<IReadOnlyDictionary<CountryId, int>> CountByCountryAsync(CancellationToken cancellationToken = default);

    Task DeleteAsync(Province province, CancellationToken cancellationToken = default);
}

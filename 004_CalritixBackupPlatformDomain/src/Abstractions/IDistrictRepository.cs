/*
 * Declares storage for districts, listed per province and optionally only active ones, with
 * per-province district counts and deletion.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Geography;

public interface IDistrictRepository : IRepository<District, DistrictId>
{
    Task<IReadOnlyCollection<District>> ListByProvinceAsync(
        ProvinceId provinceId,
        bool onlyActive = false,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Keyed by province id, so the counts for all provinces come back from one call.
    /// </summary>
    Task<IReadOnlyDictionary<ProvinceId, int>> CountByProvinceAsync(CancellationToken cancellationToken = default);

    Task DeleteAsync(District district, CancellationToken cancellationToken = default);
}

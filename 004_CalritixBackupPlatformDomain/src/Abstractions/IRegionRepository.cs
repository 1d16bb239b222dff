/*
 * Region data access adding a listing, optionally restricted to active regions, and deletion of a
 * region entity.
 */
using Calritix.Backup.Platform.Domain.Regions;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IRegionRepository : IRepository<Region, RegionId>
{
    Task<IReadOnlyCollection<Region>> ListAsync(
        bool onlyActive = false, CancellationToken cancellationToken = default
    );

    Task DeleteAsync(Region region, CancellationToken cancellationToken = default);
}

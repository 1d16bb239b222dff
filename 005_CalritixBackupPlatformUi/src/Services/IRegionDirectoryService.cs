/*
 * Declares list, create, update, status and delete calls for regions, the same flat shape as one
 * level of the country directory. The list can be limited to active regions, and every change
 * takes the acting platform user's id.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IRegionDirectoryService
{
    Task<IReadOnlyList<RegionRow>> ListAsync(bool onlyActive = false, CancellationToken cancellationToken = default);

    Task<RegionRow> CreateAsync(RegionEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<RegionRow> UpdateAsync(Guid regionId, RegionEditRequest request, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid regionId, bool isActive, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid regionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);
}

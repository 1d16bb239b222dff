/*
 * Declares list, status and delete calls for tenant machines. A status change carries a reason and
 * a note, and both changes take the acting platform user's id.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ITenantMachineDirectoryService
{
    Task<IReadOnlyList<TenantMachineRow>> ListAsync(CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid machineId, bool isActive, string reason, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid machineId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);
}

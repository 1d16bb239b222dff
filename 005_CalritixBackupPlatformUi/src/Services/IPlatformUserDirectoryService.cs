/*
 * Declares list, create, update, status and delete calls for platform user accounts. Create and
 * update both take a PlatformUserEditRequest, and none of the calls takes an acting user id.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IPlatformUserDirectoryService
{
    Task<IReadOnlyList<PlatformUserRow>> ListAsync(CancellationToken cancellationToken = default);

    Task<PlatformUserRow> CreateAsync(PlatformUserEditRequest request, CancellationToken cancellationToken = default);

    Task<PlatformUserRow> UpdateAsync(Guid userId, PlatformUserEditRequest request, CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid userId, bool isActive, CancellationToken cancellationToken = default);

    Task DeleteAsync(Guid userId, CancellationToken cancellationToken = default);
}

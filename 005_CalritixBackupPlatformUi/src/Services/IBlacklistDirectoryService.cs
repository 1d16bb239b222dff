/*
 * Contract for reading and changing the identity blacklist. It lists entries, adds one from a
 * request and deletes one with a reason, and every change carries the acting platform user's id; a
 * separate call lists the activity rows.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IBlacklistDirectoryService
{
    Task<IReadOnlyList<BlacklistedIdentityRow>> ListAsync(
        CancellationToken cancellationToken = default);

    Task<BlacklistedIdentityRow> CreateAsync(
        BlacklistedIdentityAddRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        Guid blacklistedIdentityId,
        Guid changedByPlatformUserId,
        string reason,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<BlacklistActivityRow>> ListActivityAsync(
        CancellationToken cancellationToken = default);
}

/*
 * Lists tenant users and changes a user's active status or tenant admin role. Each change records
 * the platform user who made it.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ITenantUserDirectoryService
{
    Task<IReadOnlyList<TenantUserRow>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// A reason is required and a note is optional; subscriptionId defaults to null.
    /// </summary>
    Task ChangeStatusAsync(
        Guid userId,
        bool isActive,
        string reason,
        string? note,
        Guid changedByPlatformUserId,
        Guid? subscriptionId = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike a status change, a role change also passes the user's name, email and a version
    /// number, and returns a string.
    /// </summary>
    Task<string> ChangeRoleAsync(
        Guid userId,
        string fullName,
        string email,
        bool isTenantAdmin,
        uint version,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);
}

/*
 * Declares the contract for tenant subscriptions. Create, update and delete are addressed by
 * tenant and subscription ids, while pause, resume, cancel and renew use the subscription id
 * alone. Other calls invite users and deliver activation keys. Every change takes the acting
 * platform user's id.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ISubscriptionDirectoryService
{
    Task<IReadOnlyList<SubscriptionRow>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Create returns a string rather than a row or a Guid.
    /// </summary>
    Task<string> CreateAsync(
        Guid tenantId,
        Guid productId,
        SubscriptionEditRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task UpdateAsync(
        Guid tenantId,
        Guid subscriptionId,
        SubscriptionEditRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        Guid tenantId,
        Guid subscriptionId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task ResumeAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Pausing takes a reason, and resume and cancel do not.
    /// </summary>
    Task PauseAsync(Guid subscriptionId, string reason, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task CancelAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task RenewAsync(Guid subscriptionId, DateTimeOffset newEndDate, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task InviteUserAsync(Guid subscriptionId, string email, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<SendSubscriptionActivationKeyResult> SendActivationKeyAsync(Guid subscriptionId, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike SendActivationKeyAsync, this call takes the tenant and subscription activation keys
    /// from the caller as strings and returns no result object.
    /// </summary>
    Task SendActivationKeyEmailAsync(
        Guid subscriptionId,
        Guid changedByPlatformUserId,
        string tenantActivationKey,
        string subscriptionActivationKey,
        CancellationToken cancellationToken = default);
}

/*
 * Declares a queue of subscriptions waiting for data deletion: listing them, and approving one by
 * subscription id, which returns an int.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ISubscriptionDataDeletionQueueService
{
    Task<IReadOnlyList<SubscriptionPendingDeletionRow>> ListAsync(
        CancellationToken cancellationToken = default);

    Task<int> ApproveAsync(
        Guid subscriptionId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);
}

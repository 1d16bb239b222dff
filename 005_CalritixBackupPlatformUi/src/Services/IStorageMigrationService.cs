/*
 * Declares the contract for storage migration jobs. A caller can list jobs, schedule one for a
 * tenant subscription to a destination storage server at a given UTC start, cancel it, send its
 * notification and read that job's notification history. Scheduling and cancelling return nothing,
 * so the caller has to reload the list to see the result.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IStorageMigrationService
{
    Task<IReadOnlyList<StorageMigrationJobRow>> ListAsync(
        CancellationToken cancellationToken = default);

    Task ScheduleAsync(
        Guid tenantId,
        Guid subscriptionId,
        Guid destinationStorageServerId,
        DateTimeOffset scheduledStartAtUtc,
        Guid createdByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task CancelAsync(
        Guid migrationJobId,
        Guid cancelledByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task SendNotificationAsync(
        Guid migrationJobId,
        Guid sentByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<NotificationHistoryRow>> GetNotificationHistoryAsync(
        Guid migrationJobId,
        CancellationToken cancellationToken = default);
}

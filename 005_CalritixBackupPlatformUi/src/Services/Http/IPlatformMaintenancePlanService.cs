/*
 * Declares the operations on platform maintenance plans: list them, create, update or cancel a
 * plan, send its notification and read that plan's notification history. Every call that changes a
 * plan or sends its notification takes the acting platform user's id. All calls after creation
 * name the plan by its Guid.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public interface IPlatformMaintenancePlanService
{
    Task<IReadOnlyList<PlatformMaintenancePlanRow>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Creation takes no plan id, so the caller gets no id back from this call.
    /// </summary>
    Task CreateAsync(
        string title,
        string? description,
        DateTimeOffset scheduledAtUtc,
        Guid createdByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task UpdateAsync(
        Guid planId,
        string title,
        string? description,
        DateTimeOffset scheduledAtUtc,
        Guid updatedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task CancelAsync(
        Guid planId,
        Guid cancelledByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task SendNotificationAsync(
        Guid planId,
        Guid sentByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reads the history for the one plan chosen by planId.
    /// </summary>
    Task<IReadOnlyList<NotificationHistoryRow>> GetNotificationHistoryAsync(
        Guid planId,
        CancellationToken cancellationToken = default);
}

/*
 * Declares storage for sent-notification history, looked up by event key: the newest entry for one
 * key, the newest entries overall, and entries sharing a key prefix.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Notifications;

public interface INotificationHistoryRepository : IRepository<NotificationHistoryEntry, NotificationHistoryEntryId>
{
    /// <summary>
    /// Returns null when no entry has this event key.
    /// </summary>
    Task<NotificationHistoryEntry?> FindMostRecentByEventKeyAsync(
        string eventKey,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<NotificationHistoryEntry>> ListRecentAsync(
        int count,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<NotificationHistoryEntry>> ListByEventKeyPrefixAsync(
        string eventKeyPrefix,
        CancellationToken cancellationToken = default);
}

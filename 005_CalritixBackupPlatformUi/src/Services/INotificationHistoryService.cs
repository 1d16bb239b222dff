/*
 * Declares one read call that returns recent notification history entries, sized by the count
 * argument.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface INotificationHistoryService
{
    Task<IReadOnlyList<NotificationHistoryEntry>> GetRecentAsync(int count, CancellationToken cancellationToken = default);
}

/*
 * Contract for local run history. It appends one item, lists the most recent count items, and
 * imports missing items, returning an int.
 */
using Calritix.Backup.Shared.History;

namespace Calritix.Backup.Application.History;

public interface IBackupRunHistoryStore
{
    Task AppendAsync(BackupRunHistoryItem item, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<BackupRunHistoryItem>> ListRecentAsync(int count, CancellationToken cancellationToken = default);

    Task<int> ImportMissingAsync(IReadOnlyCollection<BackupRunHistoryItem> items, CancellationToken cancellationToken = default);
}

/*
 * Contract for persisting retention holds. It lists every stored BackupRetentionHoldItem, adds a
 * batch of items, and removes a batch by the (RunId, TargetId, ObjectKey) triple, which is how a
 * hold is addressed.
 */
using System.Text.Json;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Backup;

public interface IBackupRetentionHoldStore
{
    Task<IReadOnlyList<BackupRetentionHoldItem>> ListAllAsync(CancellationToken cancellationToken = default);

    Task AddAsync(IReadOnlyCollection<BackupRetentionHoldItem> items, CancellationToken cancellationToken = default);

    Task RemoveAsync(IReadOnlyCollection<(string RunId, string TargetId, string ObjectKey)> keys, CancellationToken cancellationToken = default);
}

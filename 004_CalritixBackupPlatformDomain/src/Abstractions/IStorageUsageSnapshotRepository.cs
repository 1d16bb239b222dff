/*
 * Usage snapshots of subscriptions, adding only a lookup of the latest snapshot for one
 * subscription id.
 */
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IStorageUsageSnapshotRepository : IRepository<StorageUsageSnapshot, StorageUsageSnapshotId>
{
    Task<StorageUsageSnapshot> GetLatestAsync(TenantApplicationSubscriptionId subscriptionId, CancellationToken cancellationToken = default);
}

/*
 * Captures one measurement of a subscription's sync and backup usage against their quotas. It
 * derives usage percentages and an over-quota flag from those four byte counts. Measure is the
 * factory; it passes every byte count through Guard.NotNegative before construction, and all
 * values stay fixed afterwards.
 */
using System;
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Storage;

/// <summary>
/// Snapshot of a subscription's sync and backup storage usage against its quotas,
/// taken at <see cref="MeasuredAtUtc"/>.
/// </summary>
public sealed class StorageUsageSnapshot : Entity<StorageUsageSnapshotId>
{
    private StorageUsageSnapshot(StorageUsageSnapshotId id, TenantApplicationSubscriptionId subscriptionId, long syncQuotaBytes, long syncUsedBytes, long backupQuotaBytes, long backupUsedBytes, DateTimeOffset measuredAtUtc)
        : base(id)
    {
        SubscriptionId = subscriptionId;
        SyncQuotaBytes = syncQuotaBytes;
        SyncUsedBytes = syncUsedBytes;
        BackupQuotaBytes = backupQuotaBytes;
        BackupUsedBytes = backupUsedBytes;
        MeasuredAtUtc = measuredAtUtc;
    }

    public TenantApplicationSubscriptionId SubscriptionId { get; }

    public long SyncQuotaBytes { get; }

    public long SyncUsedBytes { get; }

    public long BackupQuotaBytes { get; }

    public long BackupUsedBytes { get; }

    public DateTimeOffset MeasuredAtUtc { get; }

    /// <summary>
    /// A zero quota gives 0 instead of dividing by zero. The result is not capped: 750 used of 1000
    /// gives 75, and 1500 of 1000 gives 150.
    /// </summary>
    public double SyncUsagePercentage => SyncQuotaBytes == 0 ? 0d : (double)SyncUsedBytes / SyncQuotaBytes * 100d;

    public double BackupUsagePercentage => BackupQuotaBytes == 0 ? 0d : (double)BackupUsedBytes / BackupQuotaBytes * 100d;

    /// <summary>
    /// The test is strictly greater-than, so usage exactly at quota is not over. With a zero quota,
    /// any used byte counts as over even though the matching percentage reads 0.
    /// </summary>
    public bool IsOverQuota => SyncUsedBytes > SyncQuotaBytes || BackupUsedBytes > BackupQuotaBytes;

    public static StorageUsageSnapshot Measure(TenantApplicationSubscriptionId subscriptionId, long syncQuotaBytes, long syncUsedBytes, long backupQuotaBytes, long backupUsedBytes, DateTimeOffset measuredAtUtc) => new(
        StorageUsageSnapshotId.New(),
        subscriptionId,
        Guard.NotNegative(syncQuotaBytes, nameof(syncQuotaBytes)),
        Guard.NotNegative(syncUsedBytes, nameof(syncUsedBytes)),
        Guard.NotNegative(backupQuotaBytes, nameof(backupQuotaBytes)),
        Guard.NotNegative(backupUsedBytes, nameof(backupUsedBytes)),
        measuredAtUtc);
}

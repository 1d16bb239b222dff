/*
 * Models one move of a subscription's stored data from a source storage server to a different
 * destination server as a small state machine. Schedule creates the job in Scheduled. The copy
 * path then runs MarkCopyStarted, any number of UpdateProgress calls, MarkOldDataDeletionStarted
 * and MarkCompleted, and each step is allowed only from the status the previous step set. Cancel
 * and MarkNotificationSent are accepted only while the job is still Scheduled. MarkFailed can end
 * the job from any status other than Completed, Failed or Cancelled.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Storage;

public sealed class StorageMigrationJob : Entity<StorageMigrationJobId>
{
    private StorageMigrationJob(
        StorageMigrationJobId id,
        TenantId tenantId,
        TenantApplicationSubscriptionId subscriptionId,
        StorageServerId sourceStorageServerId,
        StorageServerId destinationStorageServerId,
        DateTimeOffset scheduledStartAtUtc,
        StorageMigrationStatus status,
        Guid createdByPlatformUserId,
        DateTimeOffset createdAtUtc)
        : base(id)
    {
        TenantId = tenantId;
        SubscriptionId = subscriptionId;
        SourceStorageServerId = sourceStorageServerId;
        DestinationStorageServerId = destinationStorageServerId;
        ScheduledStartAtUtc = scheduledStartAtUtc;
        Status = status;
        CreatedByPlatformUserId = createdByPlatformUserId;
        CreatedAtUtc = createdAtUtc;
    }

    public TenantId TenantId { get; }
    public TenantApplicationSubscriptionId SubscriptionId { get; }
    public StorageServerId SourceStorageServerId { get; }
    public StorageServerId DestinationStorageServerId { get; }
    public DateTimeOffset ScheduledStartAtUtc { get; private set; }
    public StorageMigrationStatus Status { get; private set; }
    /// <summary>
    /// Stays null until the first UpdateProgress call, while CopiedObjectCount starts at 0, so a
    /// null total means no progress report has arrived yet.
    /// </summary>
    public int? TotalObjectCount { get; private set; }
    public int CopiedObjectCount { get; private set; }
    public int? OldDataDeletedObjectCount { get; private set; }
    public string? ErrorMessage { get; private set; }
    public Guid CreatedByPlatformUserId { get; }
    public DateTimeOffset CreatedAtUtc { get; }
    public DateTimeOffset? StartedAtUtc { get; private set; }
    public DateTimeOffset? FinishedAtUtc { get; private set; }
    public Guid? CancelledByPlatformUserId { get; private set; }
    public DateTimeOffset? NotificationSentAtUtc { get; private set; }

    public static StorageMigrationJob Schedule(
        TenantId tenantId,
        TenantApplicationSubscriptionId subscriptionId,
        StorageServerId sourceStorageServerId,
        StorageServerId destinationStorageServerId,
        DateTimeOffset scheduledStartAtUtc,
        Guid createdByPlatformUserId,
        DateTimeOffset nowUtc)
    {
        // The two record-struct ids compare by value, so the same server Guid on both sides is
        // rejected before any job id is generated.
        if (sourceStorageServerId == destinationStorageServerId)
        {
            throw new DomainException("Kaynak ve hedef depolama sunucusu aynı olamaz.");
        }

        // The caller supplies nowUtc for CreatedAtUtc instead of the clock being read here, and
        // the stored creator id is whatever Guard.NotEmpty returns.
        return new StorageMigrationJob(
            StorageMigrationJobId.New(),
            tenantId,
            subscriptionId,
            sourceStorageServerId,
            destinationStorageServerId,
            scheduledStartAtUtc,
            StorageMigrationStatus.Scheduled,
            Guard.NotEmpty(createdByPlatformUserId, nameof(createdByPlatformUserId)),
            nowUtc);
    }

    public void MarkCopyStarted(DateTimeOffset startedAtUtc)
    {
        // Only a Scheduled job may start copying, so a second call fails because the status is
        // then CopyInProgress.
        EnsureStatus(StorageMigrationStatus.Scheduled, nameof(MarkCopyStarted));
        Status = StorageMigrationStatus.CopyInProgress;
        StartedAtUtc = startedAtUtc;
    }

    public void UpdateProgress(int totalObjectCount, int copiedObjectCount)
    {
        EnsureStatus(StorageMigrationStatus.CopyInProgress, nameof(UpdateProgress));
        // Both counts are overwritten, not added to, so each call must carry running totals, e.g.
        // 500 total and 120 copied, then 500 and 340.
        TotalObjectCount = totalObjectCount;
        CopiedObjectCount = copiedObjectCount;
    }

    public void MarkOldDataDeletionStarted()
    {
        // Moving on from CopyInProgress also ends UpdateProgress, which requires that status.
        EnsureStatus(StorageMigrationStatus.CopyInProgress, nameof(MarkOldDataDeletionStarted));
        Status = StorageMigrationStatus.DeletingOldData;
    }

    public void MarkCompleted(int oldDataDeletedObjectCount, DateTimeOffset finishedAtUtc)
    {
        EnsureStatus(StorageMigrationStatus.DeletingOldData, nameof(MarkCompleted));
        Status = StorageMigrationStatus.Completed;
        OldDataDeletedObjectCount = oldDataDeletedObjectCount;
        FinishedAtUtc = finishedAtUtc;
    }

    public void MarkFailed(string? errorMessage, DateTimeOffset finishedAtUtc)
    {
        // Terminal statuses are rejected, so a job that is Scheduled, copying or deleting can be
        // failed directly, without passing through the other steps.
        if (Status is StorageMigrationStatus.Completed or StorageMigrationStatus.Failed or StorageMigrationStatus.Cancelled)
        {
            throw new DomainException("Bu taşıma işi zaten sonuçlanmış, tekrar başarısız işaretlenemez.");
        }

        Status = StorageMigrationStatus.Failed;
        // A null, empty or whitespace-only message is replaced with fixed text, so a failed job
        // always has a non-blank ErrorMessage; other messages are stored trimmed.
        ErrorMessage = string.IsNullOrWhiteSpace(errorMessage) ? "Bilinmeyen hata." : errorMessage.Trim();
        FinishedAtUtc = finishedAtUtc;
    }

    public void Cancel(Guid cancelledByPlatformUserId, DateTimeOffset cancelledAtUtc)
    {
        EnsureStatus(StorageMigrationStatus.Scheduled, nameof(Cancel));
        // The canceller id is checked before Status changes, so a rejected id leaves the job
        // Scheduled.
        CancelledByPlatformUserId = Guard.NotEmpty(cancelledByPlatformUserId, nameof(cancelledByPlatformUserId));
        Status = StorageMigrationStatus.Cancelled;
        FinishedAtUtc = cancelledAtUtc;
    }

    public void MarkNotificationSent(DateTimeOffset sentAtUtc)
    {
        EnsureStatus(StorageMigrationStatus.Scheduled, nameof(MarkNotificationSent));
        // ??= keeps the first timestamp: a repeat call while still Scheduled succeeds but leaves
        // NotificationSentAtUtc unchanged.
        NotificationSentAtUtc ??= sentAtUtc;
    }

    private void EnsureStatus(StorageMigrationStatus expected, string operationName)
    {
        if (Status != expected)
        {
            // The message names the operation and both the expected and the actual status.
            throw new DomainException($"{operationName} sadece '{expected}' durumundaki bir taşıma işi için geçerlidir (mevcut durum: '{Status}').");
        }
    }
}

public readonly record struct StorageMigrationJobId(Guid Value)
{
    public static StorageMigrationJobId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

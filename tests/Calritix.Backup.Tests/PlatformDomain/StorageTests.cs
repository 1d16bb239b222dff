/*
 * Exercises the storage aggregates. The StorageMigrationJob state machine runs from Scheduled
 * through copy and old-data deletion to Completed, Cancelled or Failed. A StorageServer capacity
 * increase may be edited or removed only through the latest record and never below the used space.
 * Quota reservations expire exclusively, and usage snapshots give percentages and an over-quota
 * flag. Every refusal test expects a DomainException and then re-reads the state to show nothing
 * changed. NewServer and NewJob give each test a fresh 1000-byte server or a job scheduled one day
 * after T0.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class StorageTests
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);
    private static readonly Guid Operator = Guid.Parse("6f1c1f1e-0000-4000-8000-000000000002");

    [Fact]
    public void StorageMigrationJob_runs_from_scheduled_to_completed()
    {
        var job = NewJob();
        // The second notification does not move NotificationSentAtUtc, which keeps the first time,
        // as the final assertion shows.
        job.MarkNotificationSent(T0.AddHours(1));
        job.MarkNotificationSent(T0.AddHours(2));
        job.MarkCopyStarted(T0.AddDays(1));
        // Progress takes a total and a copied count; 4 and then 10 out of 10 move
        // CopiedObjectCount forward before deletion starts.
        job.UpdateProgress(10, 4);
        job.UpdateProgress(10, 10);
        // Deletion is started before completing, and the count passed to MarkCompleted lands in
        // OldDataDeletedObjectCount.
        job.MarkOldDataDeletionStarted();
        job.MarkCompleted(10, T0.AddDays(2));

        Assert.Equal((StorageMigrationStatus.Completed, T0.AddHours(1), T0.AddDays(1), T0.AddDays(2)),
            (job.Status, job.NotificationSentAtUtc!.Value, job.StartedAtUtc!.Value, job.FinishedAtUtc!.Value));
        Assert.Equal((10, 10, 10), (job.TotalObjectCount!.Value, job.CopiedObjectCount, job.OldDataDeletedObjectCount!.Value));
    }

    [Fact]
    public void StorageMigrationJob_cancels_before_copy_and_fails_with_a_default_message()
    {
        var cancelled = NewJob();
        // Cancel is accepted while the job is still Scheduled, and it records the operator and
        // uses the time as FinishedAtUtc.
        cancelled.Cancel(Operator, T0.AddHours(3));
        Assert.Equal((StorageMigrationStatus.Cancelled, Operator, T0.AddHours(3)),
            (cancelled.Status, cancelled.CancelledByPlatformUserId!.Value, cancelled.FinishedAtUtc!.Value));

        var failed = NewJob();
        failed.MarkCopyStarted(T0);
        // A null error message is replaced by a fixed default text.
        failed.MarkFailed(null, T0.AddHours(1));
        Assert.Equal((StorageMigrationStatus.Failed, "Bilinmeyen hata."), (failed.Status, failed.ErrorMessage));
    }

    [Fact]
    public void StorageMigrationJob_refused_steps_throw_and_keep_the_job_as_it_was()
    {
        var server = StorageServerId.New();
        // Scheduling with the same server as source and target is refused.
        Assert.Throws<DomainException>(() => StorageMigrationJob.Schedule(TenantId.New(), TenantApplicationSubscriptionId.New(),
            server, server, T0, Operator, T0));

        var job = NewJob();
        // On a Scheduled job these calls are refused: a cancel without an operator, progress
        // before the copy, and completion before the copy. Status and timestamps stay untouched.
        Assert.Throws<DomainException>(() => job.Cancel(Guid.Empty, T0));
        Assert.Throws<DomainException>(() => job.UpdateProgress(1, 1));
        Assert.Throws<DomainException>(() => job.MarkCompleted(1, T0));
        Assert.Equal(StorageMigrationStatus.Scheduled, job.Status);
        Assert.Null(job.CancelledByPlatformUserId);
        Assert.Null(job.FinishedAtUtc);
        job.Cancel(Operator, T0);
        Assert.Equal(StorageMigrationStatus.Cancelled, job.Status);

        var copying = NewJob();
        copying.MarkCopyStarted(T0);
        // Once copying has begun, cancelling, a late notification and a second copy start are
        // refused, and StartedAtUtc keeps its first value.
        Assert.Throws<DomainException>(() => copying.Cancel(Operator, T0));
        Assert.Throws<DomainException>(() => copying.MarkNotificationSent(T0));
        Assert.Throws<DomainException>(() => copying.MarkCopyStarted(T0.AddHours(1)));
        Assert.Equal((StorageMigrationStatus.CopyInProgress, T0), (copying.Status, copying.StartedAtUtc!.Value));

        copying.MarkOldDataDeletionStarted();
        // Zero deleted objects is accepted. After completion MarkFailed is refused and
        // ErrorMessage stays null.
        copying.MarkCompleted(0, T0.AddHours(2));
        Assert.Throws<DomainException>(() => copying.MarkFailed("disk", T0.AddHours(3)));
        Assert.Equal((StorageMigrationStatus.Completed, (string?)null), (copying.Status, copying.ErrorMessage));
    }

    [Fact]
    public void StorageServer_capacity_increase_can_be_edited_and_removed()
    {
        var server = NewServer();
        // Worked example: the record keeps previous 1000 and new 1500 with the note trimmed, and
        // the server total becomes 1500.
        var change = server.IncreaseCapacity(1500, " ek disk ", Operator, T0);
        Assert.Equal((1000L, 1500L, "ek disk", server.Id), (change.PreviousCapacityBytes, change.NewCapacityBytes, change.Note, change.StorageServerId));
        Assert.Equal(1500, server.TotalCapacityBytes);

        // Editing the latest increase rewrites both the server total and the record to 1300, and
        // the null note clears the old one. The edit is accepted because 1200 used bytes fit under
        // 1300.
        server.EditLatestCapacityIncrease(change, 1300, null, usedCapacityBytes: 1200);
        Assert.Equal((1300L, 1300L, (string?)null), (server.TotalCapacityBytes, change.NewCapacityBytes, change.Note));

        // Removing the increase restores the previous 1000, which is accepted because 900 used
        // bytes fit in it.
        server.RemoveLatestCapacityIncrease(change, usedCapacityBytes: 900);
        Assert.Equal(1000, server.TotalCapacityBytes);
    }

    [Fact]
    public void StorageServer_refused_capacity_changes_keep_the_capacity()
    {
        var server = NewServer();
        // An increase must exceed the current total, so 1000, equal to it, is refused.
        Assert.Throws<DomainException>(() => server.IncreaseCapacity(1000, null, Operator, T0));
        var change = server.IncreaseCapacity(1500, null, Operator, T0);

        // Refusals: 1100 is below the 1200 used bytes; editing down to the previous 1000 is
        // refused even with nothing used; removal would leave 1001 used bytes over 1000; a record
        // from another server fails both edit and remove.
        Assert.Throws<DomainException>(() => server.EditLatestCapacityIncrease(change, 1100, null, usedCapacityBytes: 1200));
        Assert.Throws<DomainException>(() => server.EditLatestCapacityIncrease(change, 1000, null, usedCapacityBytes: 0));
        Assert.Throws<DomainException>(() => server.RemoveLatestCapacityIncrease(change, usedCapacityBytes: 1001));
        var foreign = NewServer().IncreaseCapacity(1500, null, Operator, T0);
        Assert.Throws<DomainException>(() => server.EditLatestCapacityIncrease(foreign, 1600, null, 0));
        Assert.Throws<DomainException>(() => server.RemoveLatestCapacityIncrease(foreign, 0));
        Assert.Equal((1500L, 1500L), (server.TotalCapacityBytes, change.NewCapacityBytes));

        server.IncreaseCapacity(2000, null, Operator, T0.AddDays(1));
        // After a newer increase to 2000, the 1500 record is no longer the latest and cannot be
        // removed.
        Assert.Throws<DomainException>(() => server.RemoveLatestCapacityIncrease(change, 0));
        Assert.Equal(2000, server.TotalCapacityBytes);

        // The warning threshold is a fraction: 80 is refused while 0.8 is stored.
        Assert.Throws<DomainException>(() => server.OverrideWarningThresholdPercentage(80));
        server.OverrideWarningThresholdPercentage(0.8);
        Assert.Equal(0.8, server.WarningThresholdPercentageOverride);
    }

    [Fact]
    public void StorageServer_UpdateConnection_with_a_blank_secret_keeps_the_connection()
    {
        var server = NewServer();
        // A blank secret fails the whole update, so none of the other new connection values are
        // applied.
        Assert.Throws<DomainException>(() => server.UpdateConnection("S3-2", "https://s3-2.local", "ank", "access-2", " ", false));
        Assert.Equal(("S3-1", "https://s3.local", (string?)null, "access", "secret", true),
            (server.Name, server.Endpoint, server.Region, server.AccessKey, server.SecretKey, server.UseSsl));
    }

    [Fact]
    public void QuotaReservation_expires_exclusively_and_finishes_once()
    {
        // The run id is trimmed, and ExpiresAtUtc is the start plus the lifetime, here T0 plus 30
        // minutes.
        var reservation = StorageQuotaReservation.Reserve(TenantApplicationSubscriptionId.New(), " run-1 ", 500, T0, TimeSpan.FromMinutes(30));
        Assert.Equal(("run-1", T0.AddMinutes(30)), (reservation.RunId, reservation.ExpiresAtUtc));
        Assert.True(reservation.IsActive(T0.AddMinutes(30).AddTicks(-1)));
        // Expiry is exclusive: one tick before ExpiresAtUtc the reservation is active, and at that
        // instant it is not.
        Assert.False(reservation.IsActive(T0.AddMinutes(30)));

        // Finish is accepted once. A second call throws and keeps the first byte count and time,
        // and a finished reservation is inactive even at a time before its expiry.
        reservation.Finish(450, T0.AddHours(1));
        Assert.Throws<DomainException>(() => reservation.Finish(10, T0.AddHours(2)));
        Assert.Equal((450L, T0.AddHours(1)), (reservation.ActualBytesWritten!.Value, reservation.FinishedAtUtc!.Value));
        Assert.False(reservation.IsActive(T0));
    }

    [Fact]
    public void UsageSnapshot_reports_percentages_and_over_quota()
    {
        // Worked numbers: 50 of 200 gives 25 percent for sync, and 100 of 100 gives 100 percent
        // for backup, which still does not count as over quota.
        var snapshot = StorageUsageSnapshot.Measure(TenantApplicationSubscriptionId.New(), 200, 50, 100, 100, T0);
        Assert.Equal((25d, 100d, false), (snapshot.SyncUsagePercentage, snapshot.BackupUsagePercentage, snapshot.IsOverQuota));

        // With zero quota the sync percentage is 0 rather than a division by zero, yet the nonzero
        // usage marks the snapshot over quota.
        var zeroQuota = StorageUsageSnapshot.Measure(TenantApplicationSubscriptionId.New(), 0, 1, 0, 0, T0);
        Assert.Equal((0d, true), (zeroQuota.SyncUsagePercentage, zeroQuota.IsOverQuota));
    }

    private static StorageServer NewServer() =>
        StorageServer.Register("S3-1", "https://s3.local", null, "access", "secret", true, 1000, T0);

    private static StorageMigrationJob NewJob() =>
        StorageMigrationJob.Schedule(TenantId.New(), TenantApplicationSubscriptionId.New(), StorageServerId.New(), StorageServerId.New(),
            T0.AddDays(1), Operator, T0);
}

/*
 * Reserves an estimated number of bytes of storage quota for one run of a subscription for a
 * limited time, then records the bytes actually written when the run finishes. Reserve stamps
 * creation and expiry from the caller's clock. IsActive combines finish and expiry state, and
 * Finish succeeds once.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Storage;

public sealed class StorageQuotaReservation : Entity<StorageQuotaReservationId>
{
    private StorageQuotaReservation()
    {
    }

    private StorageQuotaReservation(
        StorageQuotaReservationId id,
        TenantApplicationSubscriptionId subscriptionId,
        string runId,
        long estimatedBytes,
        DateTimeOffset createdAtUtc,
        DateTimeOffset expiresAtUtc)
        : base(id)
    {
        SubscriptionId = subscriptionId;
        RunId = runId;
        EstimatedBytes = estimatedBytes;
        CreatedAtUtc = createdAtUtc;
        ExpiresAtUtc = expiresAtUtc;
    }

    public TenantApplicationSubscriptionId SubscriptionId { get; }
    public string RunId { get; }
    public long EstimatedBytes { get; }
    public DateTimeOffset CreatedAtUtc { get; }
    public DateTimeOffset ExpiresAtUtc { get; }

    public DateTimeOffset? FinishedAtUtc { get; private set; }
    public long? ActualBytesWritten { get; private set; }

    /// <summary>
    /// Expiry is strict: at exactly ExpiresAtUtc the reservation is no longer active, and a
    /// finished reservation is inactive even before it expires.
    /// </summary>
    public bool IsActive(DateTimeOffset nowUtc) => FinishedAtUtc is null && ExpiresAtUtc > nowUtc;

    public static StorageQuotaReservation Reserve(
        TenantApplicationSubscriptionId subscriptionId,
        string runId,
        long estimatedBytes,
        DateTimeOffset nowUtc,
        TimeSpan timeToLive)
    {
        // Expiry is nowUtc plus timeToLive, e.g. a 30-minute TTL reserved at 10:00 expires at
        // 10:30.
        return new StorageQuotaReservation(
            StorageQuotaReservationId.New(),
            subscriptionId,
            Guard.NotEmpty(runId, nameof(runId)),
            Guard.NotNegative(estimatedBytes, nameof(estimatedBytes)),
            nowUtc,
            nowUtc + timeToLive);
    }

    public void Finish(long actualBytesWritten, DateTimeOffset finishedAtUtc)
    {
        // A second Finish throws, so ActualBytesWritten and FinishedAtUtc are set once; Finish
        // does not look at expiry.
        if (FinishedAtUtc is not null)
        {
            throw new DomainException("Bu rezervasyon zaten bitirilmiş.");
        }

        ActualBytesWritten = Guard.NotNegative(actualBytesWritten, nameof(actualBytesWritten));
        FinishedAtUtc = finishedAtUtc;
    }
}

public readonly record struct StorageQuotaReservationId(Guid Value)
{
    public static StorageQuotaReservationId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

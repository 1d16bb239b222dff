/*
 * Quota-reservation data access per subscription: sum the estimated bytes of active reservations
 * as a long, and find an active reservation by its run id.
 */
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IStorageQuotaReservationRepository : IRepository<StorageQuotaReservation, StorageQuotaReservationId>
{
    /// <summary>
    /// Both queries take nowUtc from the caller, so which reservations count as active depends on
    /// that instant.
    /// </summary>
    Task<long> SumActiveEstimatedBytesAsync(TenantApplicationSubscriptionId subscriptionId, DateTimeOffset nowUtc, CancellationToken cancellationToken = default);
    Task<StorageQuotaReservation> FindActiveByRunIdAsync(TenantApplicationSubscriptionId subscriptionId, string runId, DateTimeOffset nowUtc, CancellationToken cancellationToken = default);
}

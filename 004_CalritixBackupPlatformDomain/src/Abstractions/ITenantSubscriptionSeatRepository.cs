/*
 * Seat data access: find a user's seat in one subscription, count a subscription's active seats,
 * and list seats either per tenant user or per subscription.
 */
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

/// <summary>
/// kiracı kullanıcılarının aboneliklerdeki lisans koltukları.
/// </summary>
public interface ITenantSubscriptionSeatRepository : IRepository<TenantSubscriptionSeat, TenantSubscriptionSeatId>
{
    Task<TenantSubscriptionSeat> FindByUserAndSubscriptionAsync(TenantUserId tenantUserId, TenantApplicationSubscriptionId subscriptionId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Counts only active seats, while the two listings below take no status filter.
    /// </summary>
    Task<int> CountActiveBySubscriptionAsync(TenantApplicationSubscriptionId subscriptionId, CancellationToken cancellationToken = default);
    Task<IReadOnlyCollection<TenantSubscriptionSeat>> ListByTenantUserAsync(
        TenantUserId tenantUserId, CancellationToken cancellationToken = default
    );

    Task<IReadOnlyCollection<TenantSubscriptionSeat>> ListBySubscriptionAsync(
        TenantApplicationSubscriptionId subscriptionId
        , CancellationToken cancellationToken = default
    );
}

/*
 * Subscription data access linking tenants, products and storage servers: it lists subscriptions
 * per tenant, per product, per storage server or all of them, counts a tenant's subscriptions,
 * finds one by activation key hash, and deletes one.
 */
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Storage;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantApplicationSubscriptionRepository : IRepository<TenantApplicationSubscription, TenantApplicationSubscriptionId>
{
    Task<IReadOnlyCollection<TenantApplicationSubscription>> ListByTenantAsync(TenantId tenantId, CancellationToken cancellationToken = default);
    Task<IReadOnlyCollection<TenantApplicationSubscription>> ListByProductAsync(ProductId productId, CancellationToken cancellationToken = default);
    /// <summary>
    /// Yields the number of the tenant's subscriptions as an int instead of a collection.
    /// </summary>
    Task<int> CountByTenantAsync(TenantId tenantId, CancellationToken cancellationToken = default);

    /// <summary>depolama sunucusu pasifleştirilmeden önce bağlı abonelik kontrolü için.</summary>
    Task<IReadOnlyCollection<TenantApplicationSubscription>> ListByStorageServerAsync(StorageServerId storageServerId, CancellationToken cancellationToken = default);

    /// <summary>Tüm kiracıların tüm abonelikleri.</summary>
    Task<IReadOnlyCollection<TenantApplicationSubscription>> ListAllAsync(CancellationToken cancellationToken = default);

    /// <summary>Aktivasyon anahtarı hash'ine göre arar.</summary>
    Task<TenantApplicationSubscription> FindByActivationKeyHashAsync(string activationKeyHash, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes the loaded subscription entity, not its id.
    /// </summary>
    Task DeleteAsync(TenantApplicationSubscription subscription, CancellationToken cancellationToken = default);
}

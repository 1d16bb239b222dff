/*
 * Tenant-user data access: list the users of one tenant or of all tenants, find a user by tenant
 * and email, count all or only active users of a tenant, delete one, and update with an expected
 * version.
 */
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantUserRepository : IRepository<TenantUser, TenantUserId>
{
    Task<IReadOnlyCollection<TenantUser>> ListByTenantAsync(
        TenantId tenantId, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Email is looked up within one tenant, so the tenant id must be given too.
    /// </summary>
    Task<TenantUser> FindByTenantAndEmailAsync(
        TenantId tenantId, string email, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// A null filter is the default; ListByTenantAsync above covers the single-tenant case with a
    /// non-nullable id.
    /// </summary>
    Task<IReadOnlyCollection<TenantUser>> ListAsync(
        TenantId? tenantIdFilter = null, CancellationToken cancellationToken = default
    );

    /// <summary>Kota denetimi için bu kiracının toplam kullanıcı sayısı.</summary>
    Task<int> CountByTenantAsync(TenantId tenantId, CancellationToken cancellationToken = default);

    /// <summary>Kota denetimi için bu kiracının aktif kullanıcı sayısı.</summary>
    Task<int> CountActiveByTenantAsync(TenantId tenantId, CancellationToken cancellationToken = default);

    uint GetVersion(TenantUser tenantUser);

    Task UpdateAsync(
        TenantUser tenantUser, uint expectedVersion, CancellationToken cancellationToken = default
    );

    Task DeleteAsync(TenantUser tenantUser, CancellationToken cancellationToken = default);
}

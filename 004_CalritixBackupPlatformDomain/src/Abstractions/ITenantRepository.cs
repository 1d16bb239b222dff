/*
 * Tenant data access: find a tenant by company name, tax identity or activation key hash, list
 * tenants with an optional active filter, and update with an expected version.
 */
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantRepository : IRepository<Tenant, TenantId>
{
    Task<Tenant> FindByCompanyNameAsync(
        string companyName, CancellationToken cancellationToken = default
    );

    /// <summary>VKN/TC kimlik numarasına göre arar.</summary>
    Task<Tenant> FindByTaxIdentityAsync(string taxOrNationalId, CancellationToken cancellationToken = default);

    /// <summary>Aktivasyon anahtarı hash'ine göre arar.</summary>
    Task<Tenant> FindByActivationKeyHashAsync(string activationKeyHash, CancellationToken cancellationToken = default);

    /// <summary>
    /// The nullable filter defaults to null, so it has three states, unlike the plain onlyActive
    /// flag used by the product, region and storage server listings.
    /// </summary>
    Task<IReadOnlyCollection<Tenant>> ListAsync(
        bool? isActiveFilter = null, CancellationToken cancellationToken = default
    );

    uint GetVersion(Tenant tenant);

    Task UpdateAsync(
        Tenant tenant, uint expectedVersion, CancellationToken cancellationToken = default
    );
}

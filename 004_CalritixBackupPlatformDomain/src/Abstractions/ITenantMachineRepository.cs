/*
 * Machine data access per tenant: list machines, optionally filtered to one tenant, find a machine
 * by tenant and fingerprint, count a tenant's machines, delete one, and update with an expected
 * version.
 */
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantMachineRepository : IRepository<TenantMachine, TenantMachineId>
{
    Task<IReadOnlyCollection<TenantMachine>> ListAsync(
        TenantId? tenantIdFilter = null, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// The fingerprint is matched within one tenant, so both the tenant id and the fingerprint are
    /// required.
    /// </summary>
    Task<TenantMachine> FindByTenantAndFingerprintAsync(
        TenantId tenantId, string fingerprint
        , CancellationToken cancellationToken = default
    );

    Task<int> CountByTenantAsync(TenantId tenantId, CancellationToken cancellationToken = default);

    uint GetVersion(TenantMachine machine);

    Task UpdateAsync(
        TenantMachine machine, uint expectedVersion
        , CancellationToken cancellationToken = default
    );

    Task DeleteAsync(TenantMachine machine, CancellationToken cancellationToken = default);
}

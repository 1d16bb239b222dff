/*
 * Status-change records of tenants, listed per tenant id; no delete is declared.
 */
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantStatusChangeRepository : IRepository<
    TenantStatusChange, TenantStatusChangeId
    >
{
    Task<IReadOnlyCollection<TenantStatusChange>> ListByTenantAsync(
        TenantId tenantId, CancellationToken cancellationToken = default
    );
}

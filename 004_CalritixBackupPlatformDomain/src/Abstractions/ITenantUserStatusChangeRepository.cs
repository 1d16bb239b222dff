/*
 * Status-change records of tenant users, listed per user id; no delete is declared.
 */
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantUserStatusChangeRepository : IRepository<TenantUserStatusChange, TenantUserStatusChangeId>
{
    Task<IReadOnlyCollection<TenantUserStatusChange>> ListByUserAsync(
        TenantUserId userId, CancellationToken cancellationToken = default
    );
}

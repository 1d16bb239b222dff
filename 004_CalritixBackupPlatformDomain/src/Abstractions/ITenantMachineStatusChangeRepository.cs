/*
 * Status-change records of tenant machines, listed per machine id; no delete operation is
 * declared.
 */
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ITenantMachineStatusChangeRepository : IRepository<
    TenantMachineStatusChange
    , TenantMachineStatusChangeId
    >
{
    Task<IReadOnlyCollection<TenantMachineStatusChange>> ListByMachineAsync(
        TenantMachineId machineId, CancellationToken cancellationToken = default
    );
}

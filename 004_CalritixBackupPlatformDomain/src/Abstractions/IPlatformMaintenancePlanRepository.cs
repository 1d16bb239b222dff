/*
 * Maintenance-plan data access: beyond the generic get, add and update by id, it lists every plan,
 * lists those still awaiting notification, and finds the next active plan as of a given UTC
 * instant.
 */
using Calritix.Backup.Platform.Domain.Maintenance;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IPlatformMaintenancePlanRepository : IRepository<PlatformMaintenancePlan, PlatformMaintenancePlanId>
{
    Task<IReadOnlyCollection<PlatformMaintenancePlan>> ListAllAsync(CancellationToken cancellationToken = default);

    /// <summary>Bildirimi henüz yapılmamış planlar.</summary>
    Task<IReadOnlyCollection<PlatformMaintenancePlan>> ListPendingNotificationAsync(CancellationToken cancellationToken = default);

    /// <summary>asOfUtc itibarıyla sıradaki aktif plan.</summary>
    Task<PlatformMaintenancePlan> FindNextActiveAsync(DateTimeOffset asOfUtc, CancellationToken cancellationToken = default);
}

using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Abstractions;

/// <summary>
/// Kiracıyı tüm bağlı verileriyle birlikte siler.
/// </summary>
public interface ITenantCascadeDeletionService
{
    /// <summary>
    /// Removes the tenant and all of its dependent data in one call.
    /// </summary>
    Task DeleteTenantWithAllDataAsync(TenantId tenantId, CancellationToken cancellationToken = default);
}

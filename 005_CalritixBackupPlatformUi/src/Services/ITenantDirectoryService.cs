/*
 * Declares the contract for tenants: listing, creating, updates with an expectedVersion, status
 * changes with a reason and note, issuing an activation for a product, regenerating the activation
 * key, and deletion. Issuing and regenerating return their own result objects.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface ITenantDirectoryService
{
    Task<IReadOnlyList<TenantRow>> ListAsync(CancellationToken cancellationToken = default);

    Task<TenantRow> CreateAsync(
        TenantEditRequest request,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// As with products and storage servers, a tenant update takes an expectedVersion along with
    /// the request.
    /// </summary>
    Task<TenantRow> UpdateAsync(
        Guid tenantId,
        TenantEditRequest request,
        uint expectedVersion,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task ChangeStatusAsync(Guid tenantId, bool isActive, string reason, string note, Guid changedByPlatformUserId, CancellationToken cancellationToken = default);

    Task<TenantActivationIssueResult> IssueActivationAsync(
        Guid tenantId,
        Guid productId,
        Guid issuedByPlatformUserId,
        string note,
        CancellationToken cancellationToken = default);

    Task<TenantActivationKeyRegenerateResult> RegenerateActivationKeyAsync(
        Guid tenantId,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// DeleteAsync takes only the tenant id, with no acting user id, unlike every other change in
    /// this interface.
    /// </summary>
    Task DeleteAsync(Guid tenantId, CancellationToken cancellationToken = default);
}

namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Activation;

public interface IActivationRequestRepository : IRepository<ActivationRequest, ActivationRequestId>
{
    Task<IReadOnlyCollection<ActivationRequest>> ListPendingAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Activation requests that are linked to a tenant (TenantId not null).
    /// </summary>
    Task<IReadOnlyCollection<ActivationRequest>> ListLinkedToTenantsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Deletes by id alone. The other repositories here take the entity for deletion.
    /// </summary>
    Task DeleteAsync(ActivationRequestId id, CancellationToken cancellationToken = default);
}

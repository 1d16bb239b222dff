/*
 * Declares storage for activation documents, adding a lookup that returns every document belonging
 * to one tenant.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Activation;
using Calritix.Backup.Platform.Domain.Tenants;

public interface IActivationDocumentRepository : IRepository<ActivationDocument, ActivationDocumentId>
{
    /// <summary>
    /// Returns a collection, so a tenant with no documents gives an empty result, not null.
    /// </summary>
    Task<IReadOnlyCollection<ActivationDocument>> ListByTenantAsync(
        TenantId tenantId,
        CancellationToken cancellationToken = default);
}

/*
 * Agreement-version data access keyed by product: list all agreement versions of a product, get
 * the current one, and delete a version entity.
 */
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ISubscriptionAgreementRepository : IRepository<
    SubscriptionAgreementVersion, SubscriptionAgreementVersionId
    >
{
    Task<IReadOnlyCollection<SubscriptionAgreementVersion>> ListByProductAsync(
        ProductId productId, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// Like the product-version lookup, this needs only the product id and no instant.
    /// </summary>
    Task<SubscriptionAgreementVersion> GetCurrentAsync(
        ProductId productId, CancellationToken cancellationToken = default
    );

    Task DeleteAsync(
        SubscriptionAgreementVersion version, CancellationToken cancellationToken = default
    );
}

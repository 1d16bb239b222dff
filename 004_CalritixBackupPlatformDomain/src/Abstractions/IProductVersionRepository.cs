/*
 * Product-version data access: list the versions of one product, get the current one by product id
 * alone, and delete a version entity.
 */
using Calritix.Backup.Platform.Domain.Products;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IProductVersionRepository : IRepository<
    ProductVersion
    , ProductVersionId
    >
{
    Task<IReadOnlyCollection<ProductVersion>> ListByProductAsync(
        ProductId productId, CancellationToken cancellationToken = default
    );

    /// <summary>
    /// No instant is passed here, unlike the price lookup, which takes asOfUtc.
    /// </summary>
    Task<ProductVersion> GetCurrentAsync(
        ProductId productId, CancellationToken cancellationToken = default
    );

    Task DeleteAsync(
        ProductVersion version, CancellationToken cancellationToken = default
    );
}

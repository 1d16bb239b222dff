/*
 * Product data access adding a listing with an optional active-only flag, lookup by code,
 * deletion, a signing-key existence check and a version-checked update.
 */
using Calritix.Backup.Platform.Domain.Products;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IProductRepository : IRepository<Product, ProductId>
{
    Task<IReadOnlyCollection<Product>> ListAsync(
        bool onlyActive = false, CancellationToken cancellationToken = default
    );

    Task<Product> FindByCodeAsync(string code, CancellationToken cancellationToken = default);

    /// <summary>
    /// Read the version here before changing the product, then hand it to UpdateAsync below as
    /// expectedVersion.
    /// </summary>
    uint GetVersion(Product product);

    Task UpdateAsync(
        Product product, uint expectedVersion, CancellationToken cancellationToken = default
    );

    Task DeleteAsync(Product product, CancellationToken cancellationToken = default);

    Task<bool> AnyWithSigningKeyAsync(CancellationToken cancellationToken = default);
}

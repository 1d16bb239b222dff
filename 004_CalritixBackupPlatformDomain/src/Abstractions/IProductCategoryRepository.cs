/*
 * Product-category data access that adds to the generic id-based operations a full listing, a
 * lookup by string code, and a delete that takes the category entity itself.
 */
using Calritix.Backup.Platform.Domain.Products;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IProductCategoryRepository : IRepository<ProductCategory, ProductCategoryId>
{
    Task<IReadOnlyCollection<ProductCategory>> ListAsync(CancellationToken cancellationToken = default);
    Task<ProductCategory> FindByCodeAsync(string code, CancellationToken cancellationToken = default);
    Task DeleteAsync(ProductCategory category, CancellationToken cancellationToken = default);
}

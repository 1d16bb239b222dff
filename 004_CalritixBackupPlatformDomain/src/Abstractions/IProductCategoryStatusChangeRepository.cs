/*
 * Holds status-change records of product categories; beyond the generic operations it only lists
 * the records for one category id.
 */
using Calritix.Backup.Platform.Domain.Products;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IProductCategoryStatusChangeRepository : IRepository<
    ProductCategoryStatusChange
    , ProductCategoryStatusChangeId
    >
{
    Task<IReadOnlyCollection<ProductCategoryStatusChange>> ListByCategoryAsync(
        ProductCategoryId categoryId, CancellationToken cancellationToken = default
    );
}

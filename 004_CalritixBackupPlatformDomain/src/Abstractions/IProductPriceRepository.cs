/*
 * Price data access per product: list every price of a product, pick its current price as of a
 * given UTC instant, and delete a price entity.
 */
using Calritix.Backup.Platform.Domain.Products;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IProductPriceRepository : IRepository<ProductPrice, ProductPriceId>
{
    Task<IReadOnlyCollection<ProductPrice>> ListByProductAsync(
        ProductId productId, CancellationToken cancellationToken = default
    );

    Task<ProductPrice> GetCurrentAsync(
        ProductId productId, DateTimeOffset asOfUtc
        , CancellationToken cancellationToken = default
    );

    Task DeleteAsync(
        ProductPrice price, CancellationToken cancellationToken = default
    );
}

/*
 * Wraps a Guid as a price entry key; ToString yields the bare Guid text.
 */
namespace Calritix.Backup.Platform.Domain.Products;

public readonly record struct ProductPriceId(Guid Value)
{
    public static ProductPriceId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

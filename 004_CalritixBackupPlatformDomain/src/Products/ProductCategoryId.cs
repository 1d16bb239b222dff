/*
 * Wraps a Guid as a category key; ToString yields the bare Guid text.
 */
namespace Calritix.Backup.Platform.Domain.Products;

public readonly record struct ProductCategoryId(Guid Value)
{
    public static ProductCategoryId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

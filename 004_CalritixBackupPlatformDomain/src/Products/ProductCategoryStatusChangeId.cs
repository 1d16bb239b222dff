/*
 * Wraps a Guid as the key of a status change record; ToString yields the bare Guid text.
 */
namespace Calritix.Backup.Platform.Domain.Products;

public readonly record struct ProductCategoryStatusChangeId(Guid Value)
{
    public static ProductCategoryStatusChangeId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

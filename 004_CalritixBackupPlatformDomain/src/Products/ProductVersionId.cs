/*
 * Wraps a Guid as a product version key; ToString yields the bare Guid text.
 */
namespace Calritix.Backup.Platform.Domain.Products;

public readonly record struct ProductVersionId(Guid Value)
{
    public static ProductVersionId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

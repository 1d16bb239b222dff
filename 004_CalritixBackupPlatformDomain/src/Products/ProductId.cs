/*
 * Wraps a Guid as a product key; ToString returns the bare Guid.
 */
namespace Calritix.Backup.Platform.Domain.Products;

public readonly record struct ProductId(Guid Value)
{
    public static ProductId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

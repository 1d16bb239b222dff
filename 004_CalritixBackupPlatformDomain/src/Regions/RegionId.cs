/*
 * Wraps a Guid as a region key; ToString returns the bare Guid.
 */
namespace Calritix.Backup.Platform.Domain.Regions;

public readonly record struct RegionId(Guid Value)
{
    public static RegionId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

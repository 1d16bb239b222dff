/*
 * Typed Guid identifier for usage snapshots; New makes a random one.
 */
namespace Calritix.Backup.Platform.Domain.Storage;

public readonly record struct StorageUsageSnapshotId(System.Guid Value)
{
    public static StorageUsageSnapshotId New() => new(System.Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

/*
 * Typed Guid identifier for status change entries, created by New.
 */
namespace Calritix.Backup.Platform.Domain.Storage;

public readonly record struct StorageServerStatusChangeId(System.Guid Value)
{
    public static StorageServerStatusChangeId New() => new(System.Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

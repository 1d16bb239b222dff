/*
 * Wraps a Guid as a typed storage-server identifier.
 */
namespace Calritix.Backup.Platform.Domain.Storage;

public readonly record struct StorageServerId(System.Guid Value)
{
    public static StorageServerId New() => new(System.Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

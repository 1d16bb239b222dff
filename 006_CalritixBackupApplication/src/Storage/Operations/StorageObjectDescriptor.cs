/*
 * Describes one stored object by key and byte size; the modification time and ETag are optional.
 */
namespace Calritix.Backup.Application.Storage.Operations;

public sealed record StorageObjectDescriptor(
    string ObjectKey,
    long SizeBytes,
    DateTimeOffset? LastModified = null,
    string? ETag = null);

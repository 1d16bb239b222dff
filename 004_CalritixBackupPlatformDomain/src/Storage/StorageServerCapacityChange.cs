/*
 * Keeps the history entry for one storage server capacity increase, whose new value can later be
 * revised. Create and UpdateNewCapacity are internal, and StorageServer calls them after checking
 * ownership, ordering and used capacity. Neither method checks the byte values itself.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Storage;

/// <summary>
/// Records a single capacity increase of a storage server, keeping the
/// capacity before and after the change.
/// </summary>
public sealed class StorageServerCapacityChange : Entity<StorageServerCapacityChangeId>
{
    private StorageServerCapacityChange(
        StorageServerCapacityChangeId id,
        StorageServerId storageServerId,
        long previousCapacityBytes,
        long newCapacityBytes,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
        : base(id)
    {
        StorageServerId = storageServerId;
        PreviousCapacityBytes = previousCapacityBytes;
        NewCapacityBytes = newCapacityBytes;
        Note = note;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangedAtUtc = changedAtUtc;
    }

    public StorageServerId StorageServerId { get; }
    public long PreviousCapacityBytes { get; }
    /// <summary>
    /// Settable, unlike PreviousCapacityBytes, because editing the latest increase rewrites only
    /// the new value and the note.
    /// </summary>
    public long NewCapacityBytes { get; private set; }
    public string? Note { get; private set; }
    public Guid ChangedByPlatformUserId { get; }
    public DateTimeOffset ChangedAtUtc { get; }

    internal void UpdateNewCapacity(long newCapacityBytes, string? note)
    {
        NewCapacityBytes = newCapacityBytes;
        // Empty or whitespace-only notes become null and others are trimmed, the same
        // normalisation Create applies, so an edit can also clear a note.
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
    }

    internal static StorageServerCapacityChange Create(
        StorageServerId storageServerId,
        long previousCapacityBytes,
        long newCapacityBytes,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Only the creator id passes through a guard here; the previous and new byte values are
        // stored as given.
        return new StorageServerCapacityChange(
            StorageServerCapacityChangeId.New(),
            storageServerId,
            previousCapacityBytes,
            newCapacityBytes,
            string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)),
            changedAtUtc);
    }
}

public readonly record struct StorageServerCapacityChangeId(Guid Value)
{
    public static StorageServerCapacityChangeId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

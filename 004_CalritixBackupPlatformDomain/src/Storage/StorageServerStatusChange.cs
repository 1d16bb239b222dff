/*
 * Records one change of a storage server's active flag as an entry that cannot be altered later.
 * It holds the previous and new flags, a reason, an optional note, the platform user who made the
 * change and when it happened. Entries are built only through the internal Create factory. Create
 * requires a note when the reason is Other, stores a trimmed note or null when the note is blank,
 * and requires a non-empty user id before calling the private constructor.
 */
using System;
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Storage;

/// <summary>
/// Change-log row for a whole storage server's active flag.
/// Owner is <see cref="StorageServerId"/> (one or more tenants may live on a server).
/// </summary>
public sealed class StorageServerStatusChange : Entity<StorageServerStatusChangeId>
{
    private StorageServerStatusChange(StorageServerStatusChangeId id, StorageServerId storageServerId, bool previousStatus, bool newStatus, StorageServerStatusChangeReason reason, string? note, Guid changedByPlatformUserId, DateTimeOffset changedAtUtc)
        : base(id)
    {
        StorageServerId = storageServerId;
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
        Reason = reason;
        Note = note;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangedAtUtc = changedAtUtc;
    }

    public StorageServerId StorageServerId { get; }
    public bool PreviousStatus { get; }
    public bool NewStatus { get; }
    public StorageServerStatusChangeReason Reason { get; }
    public string? Note { get; }
    public Guid ChangedByPlatformUserId { get; }
    public DateTimeOffset ChangedAtUtc { get; }

    internal static StorageServerStatusChange Create(StorageServerId storageServerId, bool previousStatus, bool newStatus, StorageServerStatusChangeReason reason, string? note, Guid changedByPlatformUserId, DateTimeOffset changedAtUtc)
    {
        // The test uses the raw note, so a whitespace-only note with reason Other throws
        // DomainException before anything is created.
        if (reason == StorageServerStatusChangeReason.Other && string.IsNullOrWhiteSpace(note))
        {
            throw new DomainException("Reason 'Other' requires a note.");
        }

        // Because the check above runs first, a trimmed note stored for reason Other is never
        // null. Guard.NotEmpty supplies the user id that is stored.
        return new StorageServerStatusChange(StorageServerStatusChangeId.New(), storageServerId, previousStatus, newStatus, reason, string.IsNullOrWhiteSpace(note) ? null : note.Trim(), Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)), changedAtUtc);
    }
}

/*
 * Immutable record of one activation or deactivation of a tenant user, built through the internal
 * Create factory that TenantUser.ChangeStatus calls, holding who made the change, when and why.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Tenants;

public sealed class TenantUserStatusChange : Entity<TenantUserStatusChangeId>
{
    private TenantUserStatusChange(
        TenantUserStatusChangeId id,
        TenantUserId userId,
        bool previousStatus,
        bool newStatus,
        TenantUserStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc) : base(id)
    {
        UserId = userId;
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
        Reason = reason;
        Note = note;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangedAtUtc = changedAtUtc;
    }

    public TenantUserId UserId { get; }

    /// <summary>
    /// PreviousStatus and NewStatus hold IsActive values, with true meaning active.
    /// </summary>
    public bool PreviousStatus { get; }

    public bool NewStatus { get; }

    public TenantUserStatusChangeReason Reason { get; }

    public string? Note { get; }

    public Guid ChangedByPlatformUserId { get; }

    public DateTimeOffset ChangedAtUtc { get; }

    internal static TenantUserStatusChange Create(
        TenantUserId userId,
        bool previousStatus,
        bool newStatus,
        TenantUserStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Only reason Other demands a note; for any other reason the note is optional.
        if (reason == TenantUserStatusChangeReason.Other && string.IsNullOrWhiteSpace(note))
        {
            throw new DomainException("Reason 'Other' requires a note.");
        }

        // Blank notes are stored as null and other notes are trimmed; the acting platform user id
        // goes through Guard.NotEmpty before the record is built.
        return new TenantUserStatusChange(
            TenantUserStatusChangeId.New(),
            userId,
            previousStatus,
            newStatus,
            reason,
            string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)),
            changedAtUtc);
    }
}

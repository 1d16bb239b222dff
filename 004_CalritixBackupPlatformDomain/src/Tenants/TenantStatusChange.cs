/*
 * An immutable audit record of one tenant activation change: the tenant, the flag before and
 * after, a reason, an optional note, the platform user who made the change and the time. The
 * constructor is private and Create is internal, so code outside the assembly gets these records
 * only from Tenant.ChangeStatus.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Tenants;

public sealed class TenantStatusChange : Entity<TenantStatusChangeId>
{
    private TenantStatusChange(
        TenantStatusChangeId id,
        TenantId tenantId,
        bool previousStatus,
        bool newStatus,
        TenantStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc) : base(id)
    {
        TenantId = tenantId;
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
        Reason = reason;
        Note = note;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangedAtUtc = changedAtUtc;
    }

    public TenantId TenantId { get; }

    public bool PreviousStatus { get; }

    public bool NewStatus { get; }

    public TenantStatusChangeReason Reason { get; }

    public string? Note { get; }

    public Guid ChangedByPlatformUserId { get; }

    public DateTimeOffset ChangedAtUtc { get; }

    internal static TenantStatusChange Create(
        TenantId tenantId,
        bool previousStatus,
        bool newStatus,
        TenantStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Checked before anything is built: Other without a note throws. For any reason, a blank
        // note is stored as null and any other note is trimmed. The user id then has to pass
        // Guard.NotEmpty.
        if (reason == TenantStatusChangeReason.Other && string.IsNullOrWhiteSpace(note))
        {
            throw new DomainException("Reason 'Other' requires a note.");
        }

        return new TenantStatusChange(
            TenantStatusChangeId.New(),
            tenantId,
            previousStatus,
            newStatus,
            reason,
            string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)),
            changedAtUtc);
    }
}

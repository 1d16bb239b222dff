/*
 * An immutable audit record of one machine activation change: the machine, the flag before and
 * after, a reason, an optional note, who changed it and when. All properties are get-only, the
 * constructor is private and Create is internal, so code outside the assembly cannot build one
 * directly and receives it from TenantMachine.ChangeStatus.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Tenants;

public sealed class TenantMachineStatusChange : Entity<TenantMachineStatusChangeId>
{
    private TenantMachineStatusChange(
        TenantMachineStatusChangeId id,
        TenantMachineId machineId,
        bool previousStatus,
        bool newStatus,
        TenantMachineStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc) : base(id)
    {
        MachineId = machineId;
        PreviousStatus = previousStatus;
        NewStatus = newStatus;
        Reason = reason;
        Note = note;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangedAtUtc = changedAtUtc;
    }

    public TenantMachineId MachineId { get; }

    public bool PreviousStatus { get; }

    public bool NewStatus { get; }

    public TenantMachineStatusChangeReason Reason { get; }

    public string? Note { get; }

    public Guid ChangedByPlatformUserId { get; }

    public DateTimeOffset ChangedAtUtc { get; }

    internal static TenantMachineStatusChange Create(
        TenantMachineId machineId,
        bool previousStatus,
        bool newStatus,
        TenantMachineStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Reason Other needs a non-blank note. For other reasons the note is optional: a blank
        // note is stored as null, and " moved rack " is stored as "moved rack". The user id must
        // also pass Guard.NotEmpty.
        if (reason == TenantMachineStatusChangeReason.Other && string.IsNullOrWhiteSpace(note))
        {
            throw new DomainException("Reason 'Other' requires a note.");
        }

        return new TenantMachineStatusChange(
            TenantMachineStatusChangeId.New(),
            machineId,
            previousStatus,
            newStatus,
            reason,
            string.IsNullOrWhiteSpace(note) ? null : note.Trim(),
            Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)),
            changedAtUtc);
    }
}

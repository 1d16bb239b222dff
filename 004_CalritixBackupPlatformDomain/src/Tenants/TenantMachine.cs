/*
 * Represents a machine registered under a tenant, identified by a required name and a required
 * fingerprint, with an optional responsible person and an active flag. Register is the only public
 * way to create one, and it starts active with a new id. The other mutators edit the name, the
 * fingerprint or the responsible person. ChangeStatus flips the flag and returns a
 * TenantMachineStatusChange that the caller must keep.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Tenants;

public sealed class TenantMachine : Entity<TenantMachineId>
{
    private TenantMachine(
        TenantMachineId id,
        TenantId tenantId,
        string machineName,
        string fingerprint,
        string? responsiblePersonName,
        string? responsiblePersonContact,
        bool isActive,
        DateTimeOffset registeredAtUtc) : base(id)
    {
        TenantId = tenantId;
        MachineName = machineName;
        Fingerprint = fingerprint;
        ResponsiblePersonName = responsiblePersonName;
        ResponsiblePersonContact = responsiblePersonContact;
        IsActive = isActive;
        RegisteredAtUtc = registeredAtUtc;
    }

    /// <summary>
    /// Has no setter, so a machine stays bound to the tenant it was registered under.
    /// </summary>
    public TenantId TenantId { get; }

    public string MachineName { get; private set; }

    public string Fingerprint { get; private set; }

    public string? ResponsiblePersonName { get; private set; }
    public string? ResponsiblePersonContact { get; private set; }

    public bool IsActive { get; private set; }

    public DateTimeOffset RegisteredAtUtc { get; }

    /// <summary>
    /// The name and fingerprint must pass Guard.NotEmpty and are not trimmed here. A blank
    /// responsible-person name or contact becomes null, and other values are trimmed.
    /// </summary>
    public static TenantMachine Register(TenantId tenantId, string machineName, string fingerprint, DateTimeOffset registeredAtUtc, string? responsiblePersonName = null, string? responsiblePersonContact = null)
        => new(
            TenantMachineId.New(),
            tenantId,
            Guard.NotEmpty(machineName, nameof(machineName)),
            Guard.NotEmpty(fingerprint, nameof(fingerprint)),
            string.IsNullOrWhiteSpace(responsiblePersonName) ? null : responsiblePersonName.Trim(),
            string.IsNullOrWhiteSpace(responsiblePersonContact) ? null : responsiblePersonContact.Trim(),
            isActive: true,
            registeredAtUtc: registeredAtUtc);

    public void Rename(string machineName) => MachineName = Guard.NotEmpty(machineName, nameof(machineName));

    public void ChangeFingerprint(string fingerprint) => Fingerprint = Guard.NotEmpty(fingerprint, nameof(fingerprint));

    /// <summary>
    /// Both fields are replaced together, so passing null or whitespace for one clears it even when
    /// only the other is meant to change.
    /// </summary>
    public void ChangeResponsiblePerson(string? responsiblePersonName, string? responsiblePersonContact)
    {
        ResponsiblePersonName = string.IsNullOrWhiteSpace(responsiblePersonName) ? null : responsiblePersonName.Trim();
        ResponsiblePersonContact = string.IsNullOrWhiteSpace(responsiblePersonContact) ? null : responsiblePersonContact.Trim();
    }

    public TenantMachineStatusChange ChangeStatus(
        bool isActive,
        TenantMachineStatusChangeReason reason,
        string? note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Asking for the status the machine already has throws, so each change record shows a real
        // transition.
        if (IsActive == isActive)
        {
            throw new DomainException(
                isActive
                    ? "TenantMachine is already active."
                    : "TenantMachine is already inactive.");
        }

        // The record is built from the current IsActive before the flag changes. If Create throws,
        // for example for reason Other with no note, the machine keeps its old status.
        var change = TenantMachineStatusChange.Create(
            Id,
            IsActive,
            isActive,
            reason,
            note,
            changedByPlatformUserId,
            changedAtUtc);

        IsActive = isActive;

        return change;
    }
}

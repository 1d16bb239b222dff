/*
 * Represents a person in a tenant's account, optionally tied to one subscription. Register creates
 * an active user with a chosen admin flag, while RegisterPendingAdmin creates an inactive admin;
 * both run the name, email and phone through the same checks that Rename, ChangeEmail and
 * ChangePhone reuse. Activation state changes only through ChangeStatus, which returns a
 * TenantUserStatusChange record describing the switch, while promotion and demotion leave no
 * record.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Platform.Validation;

namespace Calritix.Backup.Platform.Domain.Tenants;

public sealed class TenantUser : Entity<TenantUserId>
{
    private TenantUser(
        TenantUserId id,
        TenantId tenantId,
        string fullName,
        string email,
        string? phone,
        bool isTenantAdmin,
        bool isActive,
        DateTimeOffset registeredAtUtc,
        TenantApplicationSubscriptionId? subscriptionId) : base(id)
    {
        TenantId = tenantId;
        SubscriptionId = subscriptionId;
        FullName = fullName;
        Email = email;
        Phone = phone;
        IsTenantAdmin = isTenantAdmin;
        IsActive = isActive;
        RegisteredAtUtc = registeredAtUtc;
    }

    public TenantId TenantId { get; }
    /// <summary>
    /// Fixed at creation; no method here links a user to another subscription.
    /// </summary>
    public TenantApplicationSubscriptionId? SubscriptionId { get; }
    public string FullName { get; private set; }
    public string Email { get; private set; }
    public string? Phone { get; private set; }
    public bool IsTenantAdmin { get; private set; }
    public bool IsActive { get; private set; }
    public DateTimeOffset RegisteredAtUtc { get; }

    public static TenantUser Register(
        TenantId tenantId,
        string fullName,
        string email,
        bool isTenantAdmin,
        DateTimeOffset registeredAtUtc,
        TenantApplicationSubscriptionId? subscriptionId = null,
        string? phone = null)
    {
        // Guard.NotEmpty runs first, then ValidateEmail trims and checks the address, so the
        // stored email has no surrounding spaces.
        return new TenantUser(
            TenantUserId.New(),
            tenantId,
            Guard.NotEmpty(fullName, nameof(fullName)),
            ValidateEmail(Guard.NotEmpty(email, nameof(email))),
            NormalizePhone(phone),
            isTenantAdmin,
            isActive: true,
            registeredAtUtc,
            subscriptionId);
    }

    public static TenantUser RegisterPendingAdmin(
        TenantId tenantId,
        string fullName,
        string email,
        DateTimeOffset registeredAtUtc,
        TenantApplicationSubscriptionId? subscriptionId = null,
        string? phone = null)
    {
        // A pending admin starts inactive and becomes active only through ChangeStatus, which
        // records who activated them and why.
        return new TenantUser(
            TenantUserId.New(),
            tenantId,
            Guard.NotEmpty(fullName, nameof(fullName)),
            ValidateEmail(Guard.NotEmpty(email, nameof(email))),
            NormalizePhone(phone),
            isTenantAdmin: true,
            isActive: false,
            registeredAtUtc,
            subscriptionId);
    }

    public void Rename(string fullName)
    {
        FullName = Guard.NotEmpty(fullName, nameof(fullName));
    }

    public void ChangeEmail(string email)
    {
        Email = ValidateEmail(Guard.NotEmpty(email, nameof(email)));
    }

    public void ChangePhone(string? phone)
    {
        Phone = NormalizePhone(phone);
    }

    private static string ValidateEmail(string email)
    {
        var normalized = email.Trim();

        if (!EmailValidator.IsValid(normalized))
        {
            throw new DomainException("Email is not a valid email address.");
        }

        return normalized;
    }

    /// <summary>
    /// Null, empty or whitespace input yields null, so ChangePhone(" ") clears the phone instead of
    /// failing validation.
    /// </summary>
    private static string? NormalizePhone(string? phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
        {
            return null;
        }

        var normalized = phone.Trim();

        if (!PhoneValidator.IsValid(normalized))
        {
            throw new DomainException("Phone is not a valid phone number.");
        }

        return normalized;
    }

    /// <summary>
    /// Neither admin toggle checks the current value or records a status change.
    /// </summary>
    public void PromoteToAdmin()
    {
        IsTenantAdmin = true;
    }

    public void DemoteFromAdmin()
    {
        IsTenantAdmin = false;
    }

    public TenantUserStatusChange ChangeStatus(
        bool isActive,
        TenantUserStatusChangeReason reason,
        string note,
        Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc)
    {
        // Asking for the status the user already has throws, so every recorded change is a real
        // flip.
        if (IsActive == isActive)
        {
            throw new DomainException(isActive
                ? "TenantUser is already active."
                : "TenantUser is already inactive.");
        }

        // The record is built from the old IsActive before the flag is updated; if Create throws,
        // e.g. for reason Other without a note, IsActive stays unchanged.
        var change = TenantUserStatusChange.Create(
            Id,
            IsActive,
            isActive,
            reason,
            note,
            changedByPlatformUserId,
            changedAtUtc);

        IsActive = isActive;

        // The user keeps no reference to the change; the caller receives it and decides what
        // happens to it.
        return change;
    }
}

using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

/// <summary>
/// Assigns a seat on a subscription to a tenant user. A released seat can be
/// reinstated later.
/// </summary>
public sealed class TenantSubscriptionSeat : Entity<TenantSubscriptionSeatId>
{
    private TenantSubscriptionSeat()
    {
    }

    private TenantSubscriptionSeat(
        TenantSubscriptionSeatId id,
        TenantUserId tenantUserId,
        TenantApplicationSubscriptionId subscriptionId,
        DateTimeOffset assignedAtUtc,
        bool isActive)
        : base(id)
    {
        TenantUserId = tenantUserId;
        SubscriptionId = subscriptionId;
        AssignedAtUtc = assignedAtUtc;
        IsActive = isActive;
    }

    public TenantUserId TenantUserId { get; }
    public TenantApplicationSubscriptionId SubscriptionId { get; }
    public DateTimeOffset AssignedAtUtc { get; }

    /// <summary>
    /// Only Release and Reinstate change this flag. Neither checks the current value, so repeating
    /// either call has no further effect. AssignedAtUtc keeps the first assignment time across
    /// releases.
    /// </summary>
    public bool IsActive { get; private set; }

    /// <summary>
    /// A new seat always starts active with a fresh id. The assignment time comes from the caller;
    /// no clock is read here.
    /// </summary>
    public static TenantSubscriptionSeat Assign(
        TenantUserId tenantUserId,
        TenantApplicationSubscriptionId subscriptionId,
        DateTimeOffset assignedAtUtc)
    {
        return new TenantSubscriptionSeat(
            TenantSubscriptionSeatId.New(),
            tenantUserId,
            subscriptionId,
            assignedAtUtc,
            isActive: true);
    }

    /// <summary>Releases a seat back to the pool so it can be reassigned.</summary>
    public void Release() => IsActive = false;

    /// <summary>Re-activates a previously released seat.</summary>
    public void Reinstate() => IsActive = true;
}

public readonly record struct TenantSubscriptionSeatId(Guid Value)
{
    public static TenantSubscriptionSeatId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

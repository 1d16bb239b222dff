/*
 * Typed wrapper around a subscription's Guid; New draws a random Guid and ToString prints the Guid
 * alone.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

public readonly record struct TenantApplicationSubscriptionId(Guid Value)
{
    public static TenantApplicationSubscriptionId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

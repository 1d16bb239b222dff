/*
 * A billing cycle choice that pairs a stored Value with a display Label, which ToString returns.
 */
namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed record SubscriptionBillingCycleOption(string Value, string Label)
{
    public override string ToString() => this.Label;
}

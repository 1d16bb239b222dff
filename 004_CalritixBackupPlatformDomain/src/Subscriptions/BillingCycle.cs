namespace Calritix.Backup.Platform.Domain.Subscriptions;

/// <summary>
/// Subscription billing frequency (tenant-side contract interval)
/// </summary>
public enum BillingCycle
{
    /// <summary>
    /// Implicit values start at 0, so OneTime is the default cycle.
    /// </summary>
    OneTime,
    Monthly,
    Yearly
}

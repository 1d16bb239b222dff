/*
 * Chooses which of a tenant's subscriptions counts for a product at a given instant.
 */
namespace Calritix.Backup.Platform.Domain.Subscriptions;

public static class SubscriptionResolution
{
    public static TenantApplicationSubscription? PickRelevant(
        IEnumerable<TenantApplicationSubscription> tenantSubscriptions,
        Products.ProductId productId,
        DateTimeOffset nowUtc)
    {
        var candidates = tenantSubscriptions.Where(s => s.ProductId == productId).ToList();

        // Priority: the first Active one whose start is at or before now and whose end is after
        // now, with missing dates counting as open; otherwise the first PendingPayment; otherwise
        // the most recently subscribed; null if none match the product.
        return candidates.FirstOrDefault(s => s.Status == SubscriptionStatus.Active
                && (!s.StartDate.HasValue || s.StartDate.Value <= nowUtc)
                && (!s.EndDate.HasValue || s.EndDate.Value > nowUtc))
            ?? candidates.FirstOrDefault(s => s.Status == SubscriptionStatus.PendingPayment)
            ?? candidates.OrderByDescending(s => s.SubscribedAtUtc).FirstOrDefault();
    }
}

/*
 * Table-driven tests for the pure evaluators. They grade storage and user counts against a limit
 * plus a percentage allowance, decide whether a plan is seat-limited, and pick the relevant
 * subscription for a product at a given time. Each evaluator takes plain values and returns a
 * status or a choice, so the cases are written as inline data.
 */
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class EvaluatorTests
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The ceiling is quota plus quota times the percentage: 1000 at 0.15 gives 1150. Use at or
    /// under quota is within quota, and up to the ceiling the policy picks warning or block. Above
    /// the ceiling (1151 here) blocks even under Warn. A negative percentage gives no allowance, so
    /// 1001 over 1000 blocks.
    /// </summary>
    [Theory]
    [InlineData(1000, 1000, 0.15, StorageQuotaPolicy.Block, StorageQuotaStatus.WithinQuota)]
    [InlineData(1150, 1000, 0.15, StorageQuotaPolicy.Warn, StorageQuotaStatus.OverQuotaWarning)]
    [InlineData(1150, 1000, 0.15, StorageQuotaPolicy.Block, StorageQuotaStatus.OverQuotaBlocked)]
    [InlineData(1151, 1000, 0.15, StorageQuotaPolicy.Warn, StorageQuotaStatus.OverQuotaBlocked)]
    [InlineData(1001, 1000, -1.0, StorageQuotaPolicy.Warn, StorageQuotaStatus.OverQuotaBlocked)]
    [InlineData(129, 100, 0.29, StorageQuotaPolicy.Warn, StorageQuotaStatus.OverQuotaWarning)]
    public void StorageQuotaEvaluator_maps_usage_against_quota_and_ceiling(
        long used, long quota, double percentage, StorageQuotaPolicy policy, StorageQuotaStatus expected)
    {
        Assert.Equal(expected, StorageQuotaEvaluator.Evaluate(used, quota, percentage, policy));
    }

    /// <summary>
    /// The extra users are the limit times the percentage, rounded down: 10 at 0.25 gives 2.5,
    /// floored to 2. So 12 users is the ceiling and 13 blocks even under Warn. For 100 at 0.29,
    /// exactly 29 extra must be allowed, so 129 is only a warning.
    /// </summary>
    [Theory]
    [InlineData(10, 10, 0.25, UserLimitPolicy.Block, UserLimitStatus.WithinLimit)]
    [InlineData(12, 10, 0.25, UserLimitPolicy.Warn, UserLimitStatus.OverLimitWarning)]
    [InlineData(12, 10, 0.25, UserLimitPolicy.Block, UserLimitStatus.OverLimitBlocked)]
    [InlineData(13, 10, 0.25, UserLimitPolicy.Warn, UserLimitStatus.OverLimitBlocked)]
    [InlineData(129, 100, 0.29, UserLimitPolicy.Warn, UserLimitStatus.OverLimitWarning)]
    public void UserLimitEvaluator_floors_the_extra_users(
        int users, int maxUsers, double percentage, UserLimitPolicy policy, UserLimitStatus expected)
    {
        Assert.Equal(expected, UserLimitEvaluator.Evaluate(users, maxUsers, percentage, policy));
    }

    /// <summary>
    /// A user-based plan with quota 5 is seat-limited and a storage-based plan with zero quota is
    /// not. With no pricing basis, only the zero-quota case is limited.
    /// </summary>
    [Theory]
    [InlineData(PricingBasis.UserBased, 5L, true)]
    [InlineData(PricingBasis.StorageBased, 0L, false)]
    [InlineData(PricingBasis.None, 0L, true)]
    [InlineData(PricingBasis.None, 5L, false)]
    public void SeatLimitPolicy_limits_user_based_and_legacy_quota_less_plans(PricingBasis basis, long quota, bool expected)
    {
        Assert.Equal(expected, SeatLimitPolicy.IsSeatLimited(basis, quota));
    }

    [Fact]
    public void SubscriptionResolution_prefers_active_in_window_then_pending_then_newest()
    {
        var tenant = TenantId.New();
        var product = ProductId.New();
        // now is thirty days after T0. The ended subscription's end date equals now, and the third
        // assertion shows it no longer counts as active at that instant.
        var now = T0.AddDays(30);
        var otherProduct = TenantApplicationSubscription.Subscribe(tenant, ProductId.New(), null, 0, T0.AddDays(9));
        var ended = TenantApplicationSubscription.Subscribe(tenant, product, null, 0, T0, endDate: now);
        var pending = TenantApplicationSubscription.Subscribe(tenant, product, null, 0, T0.AddDays(1),
            initialStatus: SubscriptionStatus.PendingPayment);
        var current = TenantApplicationSubscription.Subscribe(tenant, product, null, 0, T0.AddDays(2));
        var cancelled = TenantApplicationSubscription.Subscribe(tenant, product, null, 0, T0.AddDays(5));
        cancelled.Cancel();

        // An active in-window subscription wins over pending and ended ones. With none active, the
        // pending one wins, and with neither, the cancelled one, which started later than the
        // ended one, is chosen. A subscription for another product is ignored, so a list holding
        // only that gives null.
        Assert.Same(current, SubscriptionResolution.PickRelevant([otherProduct, ended, pending, current], product, now));
        Assert.Same(pending, SubscriptionResolution.PickRelevant([ended, cancelled, pending], product, now));
        Assert.Same(cancelled, SubscriptionResolution.PickRelevant([otherProduct, ended, cancelled], product, now));
        Assert.Null(SubscriptionResolution.PickRelevant([otherProduct], product, now));
    }
}

/*
 * Tests the TenantApplicationSubscription lifecycle. Subscribe starts Active from the given time,
 * or PendingPayment until ActivateAfterPayment. Pause and Resume track whether the platform paused
 * the subscription and why, Cancel pairs with Reactivate, and Expired allows one data deletion.
 * Refusal tests check that each rejected transition or setter throws DomainException and leaves
 * status, dates, limits and the key hash as they were. Agreement versions and seats come last:
 * marking one version current does not touch another, and a seat can be released and reinstated
 * repeatedly.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Payments;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Subscriptions;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class SubscriptionTests
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Subscribe_starts_active_from_the_subscription_time()
    {
        var price = new Money(500m, "TRY");
        // Named optional arguments set the price, a yearly cycle and the user limit; StartDate
        // takes the subscription time and EndDate stays null.
        var subscription = TenantApplicationSubscription.Subscribe(TenantId.New(), ProductId.New(), null, 1000, T0,
            price: price, billingCycle: BillingCycle.Yearly, userLimit: 5);

        Assert.Equal((SubscriptionStatus.Active, T0, (DateTimeOffset?)null), (subscription.Status, subscription.StartDate!.Value, subscription.EndDate));
        Assert.Equal((1000L, price, BillingCycle.Yearly, 5), (subscription.StorageQuotaBytes, subscription.Price!.Value, subscription.BillingCycle, subscription.UserLimit!.Value));

        // PendingPayment is an accepted initial status, and ActivateAfterPayment moves it to
        // Active.
        var pending = TenantApplicationSubscription.Subscribe(TenantId.New(), ProductId.New(), null, 0, T0,
            initialStatus: SubscriptionStatus.PendingPayment);
        pending.ActivateAfterPayment();
        Assert.Equal(SubscriptionStatus.Active, pending.Status);
    }

    [Fact]
    public void Pause_by_platform_keeps_the_reason_and_Resume_clears_it()
    {
        var subscription = NewSubscription();
        // A platform pause keeps the trimmed reason, and Resume clears both the flag and the
        // reason.
        subscription.Pause(byPlatform: true, " ödeme gecikti ");
        Assert.Equal((SubscriptionStatus.Paused, true, "ödeme gecikti"),
            (subscription.Status, subscription.PausedByPlatform, subscription.PauseReason));

        subscription.Resume();
        Assert.Equal((SubscriptionStatus.Active, false, (string?)null),
            (subscription.Status, subscription.PausedByPlatform, subscription.PauseReason));

        // A pause not made by the platform drops the given reason, so PauseReason stays null.
        subscription.Pause(byPlatform: false, "kiracı isteği");
        Assert.Equal((SubscriptionStatus.Paused, false, (string?)null),
            (subscription.Status, subscription.PausedByPlatform, subscription.PauseReason));
    }

    [Fact]
    public void Renew_of_a_platform_paused_subscription_activates_it_and_clears_the_pause()
    {
        var subscription = NewSubscription();
        subscription.Pause(byPlatform: true, "ödeme gecikti");

        // Renew takes the new end date and renewal date. On a platform-paused subscription it also
        // returns to Active and clears the pause.
        subscription.Renew(T0.AddYears(1), T0.AddMonths(11));

        Assert.Equal((SubscriptionStatus.Active, false, (string?)null),
            (subscription.Status, subscription.PausedByPlatform, subscription.PauseReason));
        Assert.Equal((T0.AddYears(1), T0.AddMonths(11)), (subscription.EndDate!.Value, subscription.RenewalDate!.Value));
    }

    [Fact]
    public void Cancel_then_Reactivate_and_Expire_then_delete_data()
    {
        var subscription = NewSubscription();
        subscription.Cancel();
        Assert.Equal(SubscriptionStatus.Cancelled, subscription.Status);
        // Reactivate brings a Cancelled subscription back to Active, from which MarkExpired is
        // then accepted.
        subscription.Reactivate();
        Assert.Equal(SubscriptionStatus.Active, subscription.Status);

        subscription.MarkExpired();
        // Data deletion is recorded on an Expired subscription, and the status stays Expired.
        subscription.MarkDataDeleted(T0.AddDays(90));
        Assert.Equal((SubscriptionStatus.Expired, T0.AddDays(90)), (subscription.Status, subscription.DataDeletedAtUtc!.Value));
    }

    [Fact]
    public void Refused_status_transitions_throw_and_keep_the_status()
    {
        // Paused is refused as an initial status, and a negative quota is refused while zero is
        // accepted elsewhere.
        Assert.Throws<DomainException>(() => TenantApplicationSubscription.Subscribe(TenantId.New(), ProductId.New(), null, 0, T0,
            initialStatus: SubscriptionStatus.Paused));
        Assert.Throws<DomainException>(() => TenantApplicationSubscription.Subscribe(TenantId.New(), ProductId.New(), null, -1, T0));

        var active = NewSubscription();
        // A platform pause needs a non-blank reason. Resume, Reactivate and ActivateAfterPayment
        // are all refused on an Active subscription, and data deletion before expiry is refused
        // too.
        Assert.Throws<DomainException>(() => active.Pause(byPlatform: true, "  "));
        Assert.Throws<DomainException>(() => active.Resume());
        Assert.Throws<DomainException>(() => active.Reactivate());
        Assert.Throws<DomainException>(() => active.ActivateAfterPayment());
        Assert.Throws<DomainException>(() => active.MarkDataDeleted(T0));
        Assert.Equal((SubscriptionStatus.Active, false, (string?)null), (active.Status, active.PausedByPlatform, active.PauseReason));

        active.Pause(byPlatform: false);
        // Pausing an already Paused subscription is refused.
        Assert.Throws<DomainException>(() => active.Pause(byPlatform: false));
        Assert.Equal(SubscriptionStatus.Paused, active.Status);

        var cancelled = NewSubscription();
        cancelled.Cancel();
        // A Cancelled subscription cannot be cancelled again, expired or renewed, and its EndDate
        // stays null.
        Assert.Throws<DomainException>(() => cancelled.Cancel());
        Assert.Throws<DomainException>(() => cancelled.MarkExpired());
        Assert.Throws<DomainException>(() => cancelled.Renew(T0.AddYears(1), null));
        Assert.Equal((SubscriptionStatus.Cancelled, (DateTimeOffset?)null), (cancelled.Status, cancelled.EndDate));

        var expired = NewSubscription();
        expired.MarkExpired();
        Assert.Throws<DomainException>(() => expired.MarkExpired());
        expired.MarkDataDeleted(T0);
        // Data deletion is recorded once; the second call throws and the first time remains.
        Assert.Throws<DomainException>(() => expired.MarkDataDeleted(T0.AddDays(1)));
        Assert.Equal(T0, expired.DataDeletedAtUtc);
    }

    [Fact]
    public void Refused_setters_throw_and_keep_the_values()
    {
        var subscription = NewSubscription();
        subscription.ChangeDates(T0, T0.AddYears(1));
        subscription.ChangeUserLimit(3);
        subscription.OverrideMaxOveragePercentage(0.2);

        // Refused: equal start and end dates, a negative quota, user limit or overage, and a blank
        // activation key. The earlier values and a null key hash remain.
        Assert.Throws<DomainException>(() => subscription.ChangeDates(T0.AddDays(5), T0.AddDays(5)));
        Assert.Throws<DomainException>(() => subscription.ChangeQuota(-1));
        Assert.Throws<DomainException>(() => subscription.ChangeUserLimit(-1));
        Assert.Throws<DomainException>(() => subscription.OverrideMaxOveragePercentage(-0.1));
        Assert.Throws<DomainException>(() => subscription.IssueActivationKey(" ", T0));

        Assert.Equal((T0, T0.AddYears(1)), (subscription.StartDate!.Value, subscription.EndDate!.Value));
        Assert.Equal((1000L, 3, 0.2), (subscription.StorageQuotaBytes, subscription.UserLimit!.Value, subscription.MaxOveragePercentageOverride!.Value));
        Assert.Null(subscription.ActivationKeyHash);
    }

    [Fact]
    public void AgreementVersion_starts_not_current_and_marking_touches_only_itself()
    {
        var product = ProductId.New();
        // The version label is trimmed on publish.
        var v1 = SubscriptionAgreementVersion.Publish(product, " v1 ", "Metin", T0);
        var v2 = SubscriptionAgreementVersion.Publish(product, "v2", "Yeni metin", T0.AddDays(1));
        v1.MarkAsCurrent();
        // Marking v2 current does not unmark v1; each flag changes only on its own instance.
        v2.MarkAsCurrent();
        Assert.Equal(("v1", true, true), (v1.VersionLabel, v1.IsCurrent, v2.IsCurrent));

        v1.UnmarkAsCurrent();
        Assert.Equal((false, true), (v1.IsCurrent, v2.IsCurrent));
    }

    [Fact]
    public void Seat_starts_active_and_release_and_reinstate_are_repeatable()
    {
        var seat = TenantSubscriptionSeat.Assign(TenantUserId.New(), TenantApplicationSubscriptionId.New(), T0);
        Assert.True(seat.IsActive);
        // A second Release does not throw, and Reinstate keeps the original AssignedAtUtc.
        seat.Release();
        seat.Release();
        Assert.False(seat.IsActive);
        seat.Reinstate();
        Assert.Equal((true, T0), (seat.IsActive, seat.AssignedAtUtc));
    }

    private static TenantApplicationSubscription NewSubscription() =>
        TenantApplicationSubscription.Subscribe(TenantId.New(), ProductId.New(), null, 1000, T0);
}

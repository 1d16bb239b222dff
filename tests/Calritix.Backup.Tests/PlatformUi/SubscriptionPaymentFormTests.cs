/*
 * Drives the platform console's subscription edit and payment add view models without any UI. A
 * price override is sent only when an amount and a currency come together. A standalone payment
 * must pick a subscription that belongs to the chosen tenant. Currency rows are shared static
 * fixtures, and the Subscription helper builds an active, monthly, 1 GiB row for a given tenant,
 * product and optional server.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Subscriptions;

namespace Calritix.Backup.Tests.PlatformUi;

/// <summary>
/// The console's subscription edit and payment add forms (plain view models, compiled in by path).
/// </summary>
public sealed class SubscriptionPaymentFormTests
{
    /// <summary>
    /// Shared currency rows; the payment test compares them by reference with Assert.Same, so these
    /// same instances must go into the option lists.
    /// </summary>
    private static readonly CurrencyRow Try = new() { CurrencyId = Guid.NewGuid().ToString(), Code = "TRY", Name = "Türk Lirası", Symbol = "₺", RateSource = "Manual" };
    private static readonly CurrencyRow Usd = new() { CurrencyId = Guid.NewGuid().ToString(), Code = "USD", Name = "ABD Doları", Symbol = "$", RateSource = "Manual" };

    private static SubscriptionRow Subscription(Guid tenantId, Guid productId, Guid? serverId = null) => new()
    {
        SubscriptionId = Guid.NewGuid().ToString(),
        TenantId = tenantId.ToString(),
        TenantTitle = "Kiracı",
        ProductId = productId.ToString(),
        ProductName = "Yedekleme",
        Status = "Active",
        BillingCycle = "Monthly",
        StorageQuotaBytes = 1024L * 1024 * 1024,
        StartDate = DateTimeOffset.Now,
        AssignedStorageServerId = serverId?.ToString(),
    };

    [Fact]
    public void Edit_sends_a_price_only_as_an_amount_and_currency_pair()
    {
        var server = new StorageServerOption(Guid.NewGuid(), "S1");
        var vm = new SubscriptionEditViewModel
        {
            StorageServerOptions = [server],
            CurrencyOptions = [NoPriceOverride(), Try],
        };
        // The loaded row has no price, so the form starts valid and the request carries no amount.
        vm.LoadFrom(Subscription(Guid.NewGuid(), Guid.NewGuid(), server.StorageServerId), isStorageBased: true, isUserBased: false);

        Assert.True(vm.Validate());
        Assert.Null(vm.ToSubscriptionEditRequest().PriceAmount);

        // An amount while the no-override currency entry is still selected fails validation.
        vm.PriceAmountValue = 250;
        Assert.False(vm.Validate());
        Assert.Contains("birlikte", vm.ValidationMessage);

        // With TRY chosen the form validates, and the request carries 250 together with the
        // currency code.
        vm.SelectedPriceCurrency = Try;
        Assert.True(vm.Validate());
        var request = vm.ToSubscriptionEditRequest();
        Assert.Equal(250m, request.PriceAmount);
        Assert.Equal("TRY", request.PriceCurrency);
    }

    [Fact]
    public void Standalone_payment_needs_a_subscription_of_the_picked_tenant()
    {
        Guid tenantA = Guid.NewGuid(), tenantB = Guid.NewGuid(), productX = Guid.NewGuid(), productY = Guid.NewGuid();
        SubscriptionRow ax = Subscription(tenantA, productX), ay = Subscription(tenantA, productY), bx = Subscription(tenantB, productX);
        var vm = new PaymentAddViewModel
        {
            IsStandalone = true,
            TenantOptions = [new TenantOption(tenantA, "A"), new TenantOption(tenantB, "B")],
            AllSubscriptions = [ax, ay, bx],
            CurrencyOptions = [Usd, Try],
            AmountValue = 100,
            Reference = "EFT-1",
        };
        // The test relies on the order of MethodOptions and picks its second entry.
        vm.SelectedMethod = vm.MethodOptions[1];

        // With no default currency id, TRY is preselected; the form still lacks a subscription.
        Assert.Same(Try, vm.SelectedCurrency);
        Assert.False(vm.Validate());

        // The filter defaults pick tenant A and product Y: the options narrow to A's two
        // subscriptions, and the one for Y is preselected.
        vm.ApplyFilterDefaults(tenantA, productY);
        Assert.Equal([ax, ay], vm.SubscriptionOptions);
        Assert.Same(ay, vm.SelectedSubscriptionOption);
        Assert.True(vm.Validate());

        // Another tenant drops the subscription picked for the first one.
        vm.SelectedTenant = vm.TenantOptions[1];
        Assert.Equal([bx], vm.SubscriptionOptions);
        Assert.Null(vm.SelectedSubscriptionOption);
        Assert.False(vm.Validate());
    }

    // The add form's "no price override" entry: a currency row with an empty code.
    private static CurrencyRow NoPriceOverride() => new()
    {
        CurrencyId = string.Empty, Code = string.Empty, Name = "Yok", Symbol = string.Empty, RateSource = "Manual", IsActive = true,
    };
}

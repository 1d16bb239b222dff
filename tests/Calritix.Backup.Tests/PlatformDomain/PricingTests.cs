/*
 * Tests for pricing and payment domain objects: the Money value, product prices, subscription
 * payments, payment method and gateway settings, products, product versions and payment documents.
 * Each test checks how input is trimmed and normalized and which state transitions are allowed. It
 * also checks that a refused call throws DomainException while leaving the object unchanged.
 * NewPayment gives the payment tests a common pending starting point.
 */
using System.Globalization;
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Payments;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Tests.PlatformDomain;

public sealed class PricingTests
{
    private static readonly DateTimeOffset T0 = new(2025, 1, 10, 9, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// A shared fee is used wherever the amount itself is not under test.
    /// </summary>
    private static readonly Money Fee = new(100m, "TRY");

    [Fact]
    public void Money_normalizes_the_currency_and_formats_two_decimals()
    {
        // ToString formats with the current culture, so the test pins it to the invariant culture
        // to get a dot separator. The finally block restores the thread's culture even if an
        // assertion fails.
        var previous = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var money = new Money(12.5m, " try ");
            Assert.Equal("TRY", money.Currency);
            Assert.Equal("12.50 TRY", money.ToString());
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }

        // Zero is a valid amount, while a negative amount, a four-letter code and a blank code are
        // refused.
        Assert.Equal(0m, new Money(0m, "usd").Amount);
        Assert.Throws<DomainException>(() => new Money(-0.01m, "TRY"));
        Assert.Throws<DomainException>(() => new Money(1m, "TRYX"));
        Assert.Throws<DomainException>(() => new Money(1m, "  "));
    }

    [Fact]
    public void ProductPrice_window_is_half_open_and_tier_is_exact()
    {
        // The price starts at T0 with tier 100 and a monthly cycle, and it is closed thirty days
        // later.
        var price = ProductPrice.Create(ProductId.New(), Fee, T0, 100, BillingCycle.Monthly);
        price.Close(T0.AddDays(30));

        // The validity window includes its start and excludes its close time.
        Assert.False(price.IsCurrent(T0.AddTicks(-1)));
        Assert.True(price.IsCurrent(T0));
        Assert.False(price.IsCurrent(T0.AddDays(30)));
        // A tier match needs the exact tier value and the same cycle; a null tier does not match
        // 100.
        Assert.True(price.IsSameTier(100, BillingCycle.Monthly));
        Assert.False(price.IsSameTier(null, BillingCycle.Monthly));
        Assert.False(price.IsSameTier(100, BillingCycle.Yearly));
        // The VAT rate is 20 percent when none is given.
        Assert.Equal(20m, price.VatRatePercent);
    }

    [Fact]
    public void ProductPrice_refuses_one_time_cycle_negative_vat_and_bad_dates_without_change()
    {
        // A one-time billing cycle and a negative VAT rate are refused at creation.
        Assert.Throws<DomainException>(() => ProductPrice.Create(ProductId.New(), Fee, T0, billingCycle: BillingCycle.OneTime));
        Assert.Throws<DomainException>(() => ProductPrice.Create(ProductId.New(), Fee, T0, vatRatePercent: -1m));

        var price = ProductPrice.Create(ProductId.New(), Fee, T0, 100, BillingCycle.Yearly);
        // Closing at the start time is refused, so the close must come after the start.
        Assert.Throws<DomainException>(() => price.Close(T0));
        price.Close(T0.AddDays(10));
        // After closing at day ten, an update starting at day ten is refused, as are a one-time
        // cycle and negative VAT. Amount and cycle stay as they were.
        Assert.Throws<DomainException>(() => price.Update(new Money(5m, "TRY"), T0.AddDays(10)));
        Assert.Throws<DomainException>(() => price.Update(new Money(5m, "TRY"), T0, 100, BillingCycle.OneTime));
        Assert.Throws<DomainException>(() => price.Update(new Money(5m, "TRY"), T0, 100, BillingCycle.Yearly, -1m));
        Assert.Equal(Fee, price.Amount);
        Assert.Equal(BillingCycle.Yearly, price.BillingCycle);

        // A valid update that omits tier and cycle resets them, so BillingCycle becomes null.
        price.Update(new Money(5m, "TRY"), T0.AddDays(1));
        Assert.Equal(5m, price.Amount.Amount);
        Assert.Null(price.BillingCycle);
    }

    [Fact]
    public void SubscriptionPayment_goes_pending_paid_refunded_and_by_gateway()
    {
        var payment = NewPayment();
        var doc = PaymentDocumentId.New();
        // Attaching the same document twice keeps a single id.
        payment.AttachDocument(doc);
        payment.AttachDocument(doc);
        Assert.Equal([doc], payment.DocumentIds);

        // A blank reference becomes null, and the note is trimmed.
        payment.Update(new Money(80m, "TRY"), T0, T0, T0, PaymentMethod.Cash, "  ", " n ");
        Assert.Null(payment.Reference);
        Assert.Equal("n", payment.Note);
        // The path shown runs Pending, Overdue, Rejected with a trimmed reason, Paid, then
        // Refunded, and refunding keeps the paid time.
        payment.MarkOverdue();
        payment.Reject(" eksik ");
        Assert.Equal("eksik", payment.RejectionReason);
        payment.MarkPaid(T0.AddDays(3));
        Assert.Equal(PaymentStatus.Paid, payment.Status);
        payment.Refund();
        Assert.Equal(PaymentStatus.Refunded, payment.Status);
        Assert.Equal(T0.AddDays(3), payment.PaidAtUtc);

        var online = NewPayment();
        // A gateway payment sets the method to OnlinePayment, trims the provider and turns a blank
        // transaction reference into null.
        online.MarkPaidByGateway(T0, " iyzico ", " ");
        Assert.Equal((PaymentMethod.OnlinePayment, "iyzico", (string?)null),
            (online.Method!.Value, online.Provider, online.ProviderTransactionReference));

        var cancelled = NewPayment();
        // Cancelling an already cancelled payment does not throw.
        cancelled.Cancel();
        cancelled.Cancel();
        Assert.Equal(PaymentStatus.Cancelled, cancelled.Status);
    }

    [Fact]
    public void SubscriptionPayment_refused_transitions_throw_and_keep_state()
    {
        var subscription = TenantApplicationSubscriptionId.New();
        // Creation is refused when the fourth argument is one tick before the third, and when the
        // method is OnlinePayment. That method is reached through MarkPaidByGateway instead.
        Assert.Throws<DomainException>(() => SubscriptionPayment.Create(subscription, Fee, T0, T0.AddTicks(-1), T0, null, null));
        Assert.Throws<DomainException>(() => SubscriptionPayment.Create(subscription, Fee, T0, T0, T0, PaymentMethod.OnlinePayment, null));

        var pending = NewPayment();
        // From Pending, a refund, a blank rejection reason, a blank gateway provider and a switch
        // to OnlinePayment are each refused. Status and method stay as they were.
        Assert.Throws<DomainException>(() => pending.Refund());
        Assert.Throws<DomainException>(() => pending.Reject(" "));
        Assert.Throws<DomainException>(() => pending.MarkPaidByGateway(T0, " ", null));
        Assert.Throws<DomainException>(() => pending.Update(Fee, T0, T0, T0, PaymentMethod.OnlinePayment, null));
        Assert.Equal(PaymentStatus.Pending, pending.Status);
        Assert.Equal(PaymentMethod.BankTransfer, pending.Method);

        // Overdue cannot be entered twice, and an overdue payment refuses Update, so the amount
        // stays at the fee.
        pending.MarkOverdue();
        Assert.Throws<DomainException>(() => pending.MarkOverdue());
        Assert.Throws<DomainException>(() => pending.Update(new Money(1m, "TRY"), T0, T0, T0, null, null));
        Assert.Equal(Fee, pending.Amount);

        // A paid payment refuses paying again, rejection and cancellation, and it keeps the first
        // paid time.
        pending.MarkPaid(T0);
        Assert.Throws<DomainException>(() => pending.MarkPaid(T0.AddDays(1)));
        Assert.Throws<DomainException>(() => pending.Reject("geç"));
        Assert.Throws<DomainException>(() => pending.Cancel());
        Assert.Equal((PaymentStatus.Paid, T0), (pending.Status, pending.PaidAtUtc!.Value));
    }

    [Fact]
    public void PaymentMethodSetting_stores_normalized_iban_and_a_bad_iban_changes_nothing()
    {
        // OnlinePayment cannot be set up as a payment method setting.
        Assert.Throws<DomainException>(() => PaymentMethodSetting.Create(PaymentMethod.OnlinePayment, true, null));

        // Spaces are removed from the IBAN and it is upper-cased, and the instructions are
        // trimmed.
        var setting = PaymentMethodSetting.Create(PaymentMethod.BankTransfer, false, " Havale ", "tr33 0006 1005 1978 6457 8413 26");
        Assert.Equal("TR330006100519786457841326", setting.IbanNumber);
        Assert.Equal("Havale", setting.InstructionsText);

        // This IBAN differs only in its last digit, which makes it fail the standard IBAN mod-97
        // check. The whole update is refused, so the flag, instructions and IBAN keep their old
        // values.
        Assert.Throws<DomainException>(() => setting.Update(true, "Yeni", "TR330006100519786457841327"));
        Assert.Equal((false, "Havale", "TR330006100519786457841326"),
            (setting.IsEnabledForSelfService, setting.InstructionsText, setting.IbanNumber));

        // Blank instructions and a blank IBAN are stored as null.
        setting.Update(true, " ", " ");
        Assert.Equal((true, (string?)null, (string?)null), (setting.IsEnabledForSelfService, setting.InstructionsText, setting.IbanNumber));
    }

    [Fact]
    public void PaymentGatewayProviderSetting_copies_parameters_and_turns_null_values_into_empty()
    {
        // One padded key maps to null and another holds a value. The source is changed after
        // Create to show that the setting keeps its own copy.
        var source = new Dictionary<string, string> { [" mode "] = null!, ["key"] = "k" };
        var setting = PaymentGatewayProviderSetting.Create("iyzico", "Iyzico", true, source);
        source["key"] = "changed";

        // The key is trimmed, and its null value is stored as an empty string.
        Assert.Equal("", setting.Parameters["mode"]);
        Assert.Equal("k", setting.Parameters["key"]);
    }

    [Fact]
    public void PaymentGatewayProviderSetting_Update_with_a_blank_key_changes_nothing()
    {
        var setting = PaymentGatewayProviderSetting.Create("iyzico", "Iyzico", true, new Dictionary<string, string> { ["mode"] = "live" });
        // A blank key refuses the whole update: display name, enabled flag and parameters keep
        // their old values, and no entry is added.
        Assert.Throws<DomainException>(() => setting.Update("Iyzico Test", false, new Dictionary<string, string> { [" "] = "x" }));
        Assert.Equal(("Iyzico", true, "live"), (setting.DisplayName, setting.IsEnabled, setting.Parameters["mode"]));
        Assert.Single(setting.Parameters);
    }

    [Fact]
    public void Product_lower_cases_the_code_and_counts_provisioning_publishes()
    {
        // The code is trimmed and lower-cased, a blank description becomes null, the feed URL is
        // trimmed and the product starts active.
        var product = Product.Create(" CBK-Pro ", "Backup", " ", ProductCategoryId.New(), PricingBasis.UserBased, " https://feed.local ");
        Assert.Equal(("cbk-pro", (string?)null, "https://feed.local", true), (product.Code, product.Description, product.VelopackUpdateFeedUrl, product.IsActive));

        // Each accepted publish raises the file version by one. Blank content is refused without
        // raising it, so two publishes give version 2 with the second content and time.
        product.PublishProvisioning("enc-1", T0);
        product.PublishProvisioning("enc-2", T0.AddDays(1));
        Assert.Throws<DomainException>(() => product.PublishProvisioning(" ", T0.AddDays(2)));
        Assert.Equal(("enc-2", 2, T0.AddDays(1)), (product.ProvisioningEncFileContent, product.ProvisioningFileVersion, product.ProvisioningPublishedAtUtc!.Value));
    }

    [Fact]
    public void ProductVersion_starts_not_current_and_keeps_its_release_time()
    {
        // A new version starts as not current, and its release notes are trimmed.
        var version = ProductVersion.Publish(ProductId.New(), "1.0.0", " ilk sürüm ", T0);
        Assert.Equal((false, "ilk sürüm"), (version.IsCurrent, version.ReleaseNotes));

        version.MarkAsCurrent();
        // Changing the version number does not move the release time.
        version.UpdateVersionNumber("1.0.1");
        Assert.Equal((true, "1.0.1", T0), (version.IsCurrent, version.VersionNumber, version.ReleasedAtUtc));
        version.UnmarkAsCurrent();
        Assert.False(version.IsCurrent);
    }

    [Fact]
    public void PaymentDocument_uploads_and_only_its_type_can_be_reclassified()
    {
        var payment = SubscriptionPaymentId.New();
        var uploader = Guid.Parse("6f1c1f1e-0000-4000-8000-000000000005");
        // The storage path is trimmed. Reclassifying changes only the document type and leaves
        // payment, path, uploader and upload time as they were.
        var document = PaymentDocument.Upload(payment, PaymentDocumentType.Receipt, " docs/1.pdf ", "dekont.pdf", uploader, T0);
        document.Reclassify(PaymentDocumentType.Invoice);

        Assert.Equal((payment, PaymentDocumentType.Invoice, "docs/1.pdf", uploader, T0),
            (document.SubscriptionPaymentId, document.DocumentType, document.StoragePath, document.UploadedByPlatformUserId, document.UploadedAtUtc));
    }

    /// <summary>
    /// Returns a fresh pending bank-transfer payment for the fee with reference REF-1, so each
    /// scenario starts from the same state.
    /// </summary>
    private static SubscriptionPayment NewPayment() =>
        SubscriptionPayment.Create(TenantApplicationSubscriptionId.New(), Fee, T0, T0.AddDays(30), T0.AddDays(7),
            PaymentMethod.BankTransfer, "REF-1");
}

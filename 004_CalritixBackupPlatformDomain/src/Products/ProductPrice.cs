/*
 * Models one price entry for a product: an amount, a start time, an optional end, VAT settings,
 * and an optional storage baseline and billing cycle that together form its tier. Both the
 * argument constructor and Update refuse a OneTime billing cycle and a negative VAT rate. Close
 * sets the end of the validity window. IsCurrent and IsSameTier let callers pick the entry that
 * applies at a given moment for a given tier.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Payments;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Products;

public sealed class ProductPrice : Entity<ProductPriceId>
{
    /// <summary>
    /// None of the checks in the other constructor run here, and all properties keep their default
    /// values.
    /// </summary>
    private ProductPrice()
    {
    }

    private ProductPrice(
        ProductPriceId id,
        ProductId productId,
        Money amount,
        DateTimeOffset effectiveFromUtc,
        DateTimeOffset? effectiveToUtc,
        int? storageGigabytesBaseline,
        BillingCycle? billingCycle,
        decimal vatRatePercent,
        bool isVatIncluded)
        : base(id)
    {
        // Price kayitlarinda BillingCycle OneTime olamaz.
        if (billingCycle == Subscriptions.BillingCycle.OneTime)
            throw new DomainException("Fiyat kaydında BillingCycle sadece Monthly ya da Yearly olabilir.");
        // Only values below zero are refused; a rate of 0 passes.
        if (vatRatePercent < 0m)
            throw new DomainException("KDV oranı negatif olamaz.");

        ProductId = productId;
        Amount = amount;
        EffectiveFromUtc = effectiveFromUtc;
        EffectiveToUtc = effectiveToUtc;
        StorageGigabytesBaseline = storageGigabytesBaseline;
        BillingCycle = billingCycle;
        VatRatePercent = vatRatePercent;
        IsVatIncluded = isVatIncluded;
    }

    public ProductId ProductId { get; }
    public Money Amount { get; private set; }
    public DateTimeOffset EffectiveFromUtc { get; private set; }
    public DateTimeOffset? EffectiveToUtc { get; private set; }

    public int? StorageGigabytesBaseline { get; private set; }

    public BillingCycle? BillingCycle { get; private set; }
    /// <summary>
    /// Fiyat kaydına ozgü KDV oranı. Varsayılan 20%.
    /// </summary>
    public decimal VatRatePercent { get; private set; }
    /// <summary>
    /// Bu fiyat KDV dahil mi (true) yoksa KDV haric (false)?
    /// </summary>
    public bool IsVatIncluded { get; private set; }

    /// <summary>
    /// The window is half-open. An entry starting at T and ending at U is current at T and at any
    /// moment before U, but not at U itself. With no end it stays current from T onward.
    /// </summary>
    public bool IsCurrent(DateTimeOffset asOfUtc) =>
        EffectiveFromUtc <= asOfUtc && (EffectiveToUtc is null || EffectiveToUtc > asOfUtc);

    /// <summary>
    /// Both values must match exactly, and null matches only null. So a 100 GB Monthly entry is not
    /// the same tier as a 100 GB entry with no cycle.
    /// </summary>
    public bool IsSameTier(int? storageGigabytesBaseline, BillingCycle? billingCycle) =>
        StorageGigabytesBaseline == storageGigabytesBaseline &&
        BillingCycle == billingCycle;

    /// <summary>
    /// New entries always start with no end; an end is added later through Close. Without the
    /// optional arguments the rate is 20 and the amount is treated as VAT-exclusive.
    /// </summary>
    public static ProductPrice Create(
        ProductId productId,
        Money amount,
        DateTimeOffset effectiveFromUtc,
        int? storageGigabytesBaseline = null,
        BillingCycle? billingCycle = null,
        decimal vatRatePercent = 20m,
        bool isVatIncluded = false)
        => new(ProductPriceId.New(), productId, amount, effectiveFromUtc, null, storageGigabytesBaseline, billingCycle,
            vatRatePercent, isVatIncluded);

    /// <summary>
    /// The end must fall strictly after the start, so closing at the start time itself is refused.
    /// A second call replaces any earlier end.
    /// </summary>
    public void Close(DateTimeOffset effectiveToUtc)
    {
        if (effectiveToUtc <= EffectiveFromUtc)
            throw new DomainException("Effective-to date must be after the effective-from date.");

        EffectiveToUtc = effectiveToUtc;
    }

    /// <summary>
    /// Bir fiyat kaydının değerlerini degistirir.
    /// </summary>
    public void Update(
        Money amount,
        DateTimeOffset effectiveFromUtc,
        int? storageGigabytesBaseline = null,
        BillingCycle? billingCycle = null,
        decimal vatRatePercent = 20m,
        bool isVatIncluded = false)
    {
        // The new start is checked against the existing end, which Update leaves unchanged; with
        // no end set, any start is accepted. Omitted optional arguments become null tier values
        // and a rate of 20, which overwrite the stored tier and VAT settings.
        if (EffectiveToUtc.HasValue && effectiveFromUtc >= EffectiveToUtc.Value)
            throw new DomainException("Effective-from date must be before the effective-to date.");

        if (billingCycle == Subscriptions.BillingCycle.OneTime)
            throw new DomainException("Fiyat kaydında BillingCycle sadece Monthly ya da Yearly olabilir.");
        if (vatRatePercent < 0m)
            throw new DomainException("KDV oranı negatif olamaz.");

        Amount = amount;
        EffectiveFromUtc = effectiveFromUtc;
        StorageGigabytesBaseline = storageGigabytesBaseline;
        BillingCycle = billingCycle;
        VatRatePercent = vatRatePercent;
        IsVatIncluded = isVatIncluded;
    }
}

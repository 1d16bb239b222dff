namespace Calritix.Backup.Platform.Ui.Products;

using System;
using System.Collections.Generic;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

/// <summary>
/// Ödeme Döngüsü (BillingCycle) option for the "Ödeme Döngüsü" dropdown in the dialog.
/// </summary>
public sealed record ProductPriceBillingCycleOption(string Value, string Label)
{
    /// <summary>
    /// A combo box without a template shows the Label instead of the record's generated text.
    /// </summary>
    public override string ToString() => this.Label;
}

/// <summary>
/// ViewModel for <see cref="ProductPriceAddDialog"/> — captures the fields required to add a NEW
/// product price entry.
/// </summary>
public sealed class ProductPriceAddViewModel : ViewModelBase
{
    /// <summary>
    /// Order matters: index 0 is the default for any basis other than StorageBased.
    /// </summary>
    public IReadOnlyList<ProductPriceBillingCycleOption> BillingCycleOptions { get; } =
    [
        new("Monthly", "Aylık"),
        new("Yearly", "Yıllık"),
    ];

    private string productName = string.Empty;

    public string ProductName
    {
        get => this.productName;
        set
        {
            if (this.SetProperty(ref this.productName, value))
            {
                this.OnPropertyChanged(nameof(this.HeaderText));
            }
        }
    }

    /// <summary>
    /// Re-announced when ProductName changes.
    /// </summary>
    public string HeaderText => $"'{ProductName}' için yeni fiyat ekle";

    /// <summary>
    /// Product's pricing basis (<c>StorageBased</c> or <c>UserBased</c>). Drives which
    /// pricing fields are relevant: storage-based needs the GB baseline + yearly cycle, user-based
    /// uses the monthly cycle and needs no GB baseline.
    /// </summary>
    public string PricingBasis
    {
        get => this.pricingBasis;
        set
        {
            // PricingBasis, IsStorageBased and IsUserBased are announced together. Each assignment
            // resets the billing cycle to the basis default, overwriting any earlier choice.
            this.pricingBasis = value;
            this.OnPropertyChanged();
            this.OnPropertyChanged(nameof(this.IsStorageBased));
            this.OnPropertyChanged(nameof(this.IsUserBased));
            this.SelectedBillingCycle = this.DefaultBillingCycleFor(this.pricingBasis);
        }
    }

    /// <summary>
    /// Storage-based products: yearly (Yıllık) by default, user-based: monthly
    /// (Aylık) by default.
    /// </summary>
    private ProductPriceBillingCycleOption DefaultBillingCycleFor(string basis) =>
        string.Equals(basis, "StorageBased", StringComparison.OrdinalIgnoreCase)
            ? this.BillingCycleOptions.First(o => o.Value == "Yearly")
            : this.BillingCycleOptions[0];

    /// <summary>
    /// A null or unknown basis counts as user-based.
    /// </summary>
    public bool IsStorageBased => string.Equals(this.PricingBasis, "StorageBased", StringComparison.OrdinalIgnoreCase);

    public bool IsUserBased => !this.IsStorageBased;

    /// <summary>
    /// Storage baseline (GB) — only relevant for storage-based products.
    /// </summary>
    public int? StorageGigabytesBaselineValue
    {
        get => this.storageGigabytesBaselineValue;
        set
        {
            if (this.SetProperty(ref this.storageGigabytesBaselineValue, value))
            {
                this.Revalidate();
            }
        }
    }

    /// <summary>
    /// Ödeme Döngüsü.
    /// </summary>
    public ProductPriceBillingCycleOption? SelectedBillingCycle
    {
        get => this.selectedBillingCycle;
        set
        {
            if (this.SetProperty(ref this.selectedBillingCycle, value))
            {
                this.Revalidate();
            }
        }
    }

    private double? amountValue;

    public double? AmountValue
    {
        get => this.amountValue;
        set
        {
            if (this.SetProperty(ref this.amountValue, value))
            {
                this.Revalidate();
            }
        }
    }

    private double? vatRatePercentValue = 20.0;

    public double? VatRatePercentValue
    {
        get => this.vatRatePercentValue;
        set
        {
            if (this.SetProperty(ref this.vatRatePercentValue, value))
            {
                this.Revalidate();
            }
        }
    }

    private string pricingBasis = "StorageBased";

    private ProductPriceBillingCycleOption? selectedBillingCycle;

    private int? storageGigabytesBaselineValue;

    private IReadOnlyList<CurrencyRow> currencyOptions = Array.Empty<CurrencyRow>();

    private bool isVatIncluded;

    /// <summary>
    /// Captured once, when the view model is built.
    /// </summary>
    private DateTime? effectiveFrom = DateTime.Today;

    private string? validationMessage;

    private bool isValid;

    private CurrencyRow? selectedCurrency;

    public ProductPriceAddViewModel()
    {
        // The field is set directly, followed by a single Revalidate, so a new dialog starts
        // invalid on the amount rule.
        this.selectedBillingCycle = this.DefaultBillingCycleFor(this.PricingBasis);
        this.Revalidate();
    }

    /// <summary>
    /// Available currency rows for the dropdown. The dialog is pre-selected from
    /// <see cref="DefaultCurrencyId"/>, falling back to TRY, then the first row.
    /// </summary>
    public IReadOnlyList<CurrencyRow> CurrencyOptions
    {
        get => this.currencyOptions;
        set
        {
            // Auto-selection runs only while nothing is selected, so set DefaultCurrencyId before
            // the options. An empty list leaves the selection null, which fails validation.
            if (this.SetProperty(ref this.currencyOptions, value) && this.SelectedCurrency is null)
            {
                // Matched by Guid.ToString() text (lowercase, hyphenated) against CurrencyId.
                CurrencyRow? defaultCurrency = this.DefaultCurrencyId is { } id
                    ? value.FirstOrDefault(c => c.CurrencyId == id.ToString())
                    : null;
                defaultCurrency ??= value.FirstOrDefault(c => c.Code == "TRY")
                    ?? value.FirstOrDefault();
                this.SelectedCurrency = defaultCurrency;
            }
        }
    }

    /// <summary>
    /// The product's default currency Id; used to pre-select <see cref="SelectedCurrency"/>.
    /// </summary>
    public Guid? DefaultCurrencyId { get; set; }

    public CurrencyRow? SelectedCurrency
    {
        get => this.selectedCurrency;
        set
        {
            if (this.SetProperty(ref this.selectedCurrency, value))
            {
                this.Revalidate();
            }
        }
    }

    /// <summary>
    /// Required — the customer's current-price window opens at this date; the server closes the
    /// previously open entry at the same moment. Defaults to today (the DatePicker's initial value).
    /// </summary>
    public DateTime? EffectiveFrom
    {
        get => this.effectiveFrom;
        set
        {
            if (this.SetProperty(ref this.effectiveFrom, value))
            {
                this.Revalidate();
            }
        }
    }

    public string? ValidationMessage
    {
        get => this.validationMessage;
        private set
        {
            if (this.SetProperty(ref this.validationMessage, value))
            {
                this.OnPropertyChanged(nameof(this.HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(this.ValidationMessage);

    public bool IsValid
    {
        get => this.isValid;
        private set => this.SetProperty(ref this.isValid, value);
    }

    public bool IsVatIncluded
    {
        get => this.isVatIncluded;
        set => this.SetProperty(ref this.isVatIncluded, value);
    }

    public bool Validate()
    {
        this.Revalidate();
        return this.IsValid;
    }

    /// <summary>
    /// The first failing rule wins. Amount must be above 0, and VAT may be 0. The GB baseline must
    /// be 1 or more for storage-based products only, and null fails it. IsVatIncluded is not
    /// checked.
    /// </summary>
    private void Revalidate()
    {
        if (this.AmountValue is null or <= 0d)
        {
            this.ValidationMessage = "Tutar geçerli bir sayı olmalıdır.";
            this.IsValid = false;
            return;
        }

        if (this.SelectedCurrency is null)
        {
            this.ValidationMessage = "Bir para birimi seçin.";
            this.IsValid = false;
            return;
        }

        if (this.EffectiveFrom is null)
        {
            this.ValidationMessage = "Geçerlilik başlangıcı zorunludur.";
            this.IsValid = false;
            return;
        }

        // Storage-based-only pricing field (GB baseline).
        if (this.IsStorageBased && this.StorageGigabytesBaselineValue is not > 0)
        {
            this.ValidationMessage = "Depolama baz değeri (GB) 1 veya daha büyük bir sayı olmalıdır.";
            this.IsValid = false;
            return;
        }

        if (this.SelectedBillingCycle is null)
        {
            this.ValidationMessage = "Ödeme döngüsü (Aylık/Yıllık) seçilmelidir.";
            this.IsValid = false;
            return;
        }

        if (this.VatRatePercentValue is null or < 0d)
        {
            this.ValidationMessage = "KDV oranı geçerli (0 veya daha büyük) bir sayı olmalıdır.";
            this.IsValid = false;
            return;
        }

        this.ValidationMessage = null;
        this.IsValid = true;
    }

    /// <summary>
    /// Call only after Validate, since null becomes 0. The cast keeps about 15 significant digits,
    /// so 19.99 gives 19.99m. Values beyond decimal range throw OverflowException.
    /// </summary>
    public decimal ToAmount() => (decimal)this.AmountValue.GetValueOrDefault();

    /// <summary>
    /// Only the pricing fields meaningful for the current basis are sent — storage-based keeps the GB
    /// baseline, user-based sends null.
    /// </summary>
    public int? ToStorageGigabytesBaseline() =>
        this.IsStorageBased ? this.StorageGigabytesBaselineValue : null;

    public string? ToBillingCycle() => this.SelectedBillingCycle?.Value;

    /// <summary>
    /// The 20 fallback applies only to null, which validation already rejects; 18.0 gives 18m.
    /// </summary>
    public decimal ToVatRatePercent() => (decimal)this.VatRatePercentValue.GetValueOrDefault(20d);

    /// <summary>
    /// Converts the picked date (a <c>Date</c> at local midnight) to an offset-stamped value —
    /// the local offset is used at the chosen date so DST is honoured. The server stores the value
    /// as its current-price window start.
    /// </summary>
    public DateTimeOffset ToEffectiveFromOffset() =>
        new(this.EffectiveFrom!.Value, TimeZoneInfo.Local.GetUtcOffset(this.EffectiveFrom.Value));
}

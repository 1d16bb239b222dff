/*
 * Holds the editable state of one product price and keeps a running validity verdict. Every setter
 * for a validated field re-runs Revalidate, which sets ValidationMessage and IsValid from the
 * first rule that fails. The owner sets ProductName, PricingBasis and CurrencyOptions, then calls
 * LoadFrom. LoadFrom resolves the currency against CurrencyOptions, so it must come after them.
 * Once the dialog is confirmed, the To* methods turn the form values into the decimal, nullable
 * and DateTimeOffset shapes passed to the price service.
 */
using System;
using System.Collections.Generic;

using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductPriceEditViewModel : ViewModelBase
{
    private double? amountValue;
    private IReadOnlyList<CurrencyRow> currencyOptions = Array.Empty<CurrencyRow>();
    private CurrencyRow? selectedCurrency;
    /// <summary>
    /// New forms start on today's local date and a 20 percent VAT rate; the constructor then picks
    /// the first billing cycle.
    /// </summary>
    private DateTime? effectiveFrom = DateTime.Today;
    private int? storageGigabytesBaselineValue;
    private ProductPriceBillingCycleOption? selectedBillingCycle;
    private double? vatRatePercentValue = 20;
    private bool isVatIncluded;
    private string? validationMessage;
    private bool isValid;

    /// <summary>
    /// LoadFrom matches a row's billing cycle against each option's Value, and the first entry
    /// serves both as the constructor default and as the fallback for unmatched values.
    /// </summary>
    public IReadOnlyList<ProductPriceBillingCycleOption> BillingCycleOptions { get; } =
    [
        new ProductPriceBillingCycleOption("Monthly", "Aylık"),
        new ProductPriceBillingCycleOption("Yearly", "Yıllık"),
    ];

    private string productName = string.Empty;

    public string ProductName
    {
        get => productName;
        set
        {
            if (SetProperty(ref productName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    private string pricingBasis = "StorageBased";

    /// <summary>
    /// Enclosing product's pricing basis — drives which optional fields are required.
    /// </summary>
    public string PricingBasis
    {
        get => pricingBasis;
        set
        {
            // Changing the basis does not re-run Revalidate; the storage-baseline rule sees the
            // new basis at the next validated field change or Validate call.
            if (SetProperty(ref pricingBasis, value))
            {
                OnPropertyChanged(nameof(IsStorageBased));
                OnPropertyChanged(nameof(IsUserBased));
            }
        }
    }

    public ProductPriceEditViewModel()
    {
        selectedBillingCycle = BillingCycleOptions[0];

        // Runs the rules once so a fresh form starts invalid, because AmountValue is null, with
        // the amount message already set.
        Revalidate();
    }

    /// <summary>
    /// Computed on read; the ProductName setter raises its change notification.
    /// </summary>
    public string HeaderText => $"'{ProductName}' fiyatını düzelt";

    /// <summary>
    /// The comparison ignores case; any other value, null included, makes the form user-based.
    /// </summary>
    public bool IsStorageBased =>
        string.Equals(PricingBasis, "StorageBased", StringComparison.OrdinalIgnoreCase);

    public bool IsUserBased => !IsStorageBased;

    public int? StorageGigabytesBaselineValue
    {
        get => storageGigabytesBaselineValue;
        set
        {
            if (SetProperty(ref storageGigabytesBaselineValue, value))
            {
                Revalidate();
            }
        }
    }

    public ProductPriceBillingCycleOption? SelectedBillingCycle
    {
        get => selectedBillingCycle;
        set
        {
            if (SetProperty(ref selectedBillingCycle, value))
            {
                Revalidate();
            }
        }
    }

    public double? AmountValue
    {
        get => amountValue;
        set
        {
            if (SetProperty(ref amountValue, value))
            {
                Revalidate();
            }
        }
    }

    public double? VatRatePercentValue
    {
        get => vatRatePercentValue;
        set
        {
            if (SetProperty(ref vatRatePercentValue, value))
            {
                Revalidate();
            }
        }
    }

    public bool IsVatIncluded
    {
        get => isVatIncluded;
        // No validation rule reads this flag, so changing it does not trigger Revalidate.
        set => SetProperty(ref isVatIncluded, value);
    }

    public IReadOnlyList<CurrencyRow> CurrencyOptions
    {
        get => currencyOptions;
        // Replacing the list neither revalidates nor clears SelectedCurrency; only LoadFrom
        // resolves a currency against it.
        set => SetProperty(ref currencyOptions, value);
    }

    public CurrencyRow? SelectedCurrency
    {
        get => selectedCurrency;
        set
        {
            if (SetProperty(ref selectedCurrency, value))
            {
                Revalidate();
            }
        }
    }

    public DateTime? EffectiveFrom
    {
        get => effectiveFrom;
        set
        {
            if (SetProperty(ref effectiveFrom, value))
            {
                Revalidate();
            }
        }
    }

    /// <summary>
    /// Loads an existing price row for editing.
    /// </summary>
    public void LoadFrom(ProductPriceRow row)
    {
        // Each assignment goes through its setter, so Revalidate runs after every changed field
        // and the final verdict reflects all loaded values.
        AmountValue = (double)row.Amount;
        // A currency code absent from CurrencyOptions, or an empty list, leaves SelectedCurrency
        // null, and the form then fails the currency rule.
        SelectedCurrency = System.Linq.Enumerable.FirstOrDefault(CurrencyOptions, c => c.Code == row.Currency);
        // The stored instant is converted to local time before the time part is dropped, so 22:00
        // UTC in a UTC+3 zone loads as the following local day.
        EffectiveFrom = row.EffectiveFromUtc.LocalDateTime.Date;
        StorageGigabytesBaselineValue = row.StorageGigabytesBaseline;
        // An unrecognised billing cycle falls back to the first option instead of leaving the
        // selection empty.
        SelectedBillingCycle =
            System.Linq.Enumerable.FirstOrDefault(BillingCycleOptions, o => o.Value == row.BillingCycle)
            ?? BillingCycleOptions[0];
        VatRatePercentValue = (double)row.VatRatePercent;
        IsVatIncluded = row.IsVatIncluded;
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            if (SetProperty(ref validationMessage, value))
            {
                OnPropertyChanged(nameof(HasValidationMessage));
            }
        }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public bool Validate()
    {
        // Re-running the rules here catches changes that do not revalidate on their own, such as a
        // new PricingBasis.
        Revalidate();
        return IsValid;
    }

    private void Revalidate()
    {
        // Rules run in a fixed order and stop at the first failure, so an amount of 0 with no
        // currency reports only the amount message.
        if (AmountValue is null or <= 0)
        {
            ValidationMessage = "Tutar geçerli bir sayı olmalıdır.";
            IsValid = false;
            return;
        }

        if (SelectedCurrency is null)
        {
            ValidationMessage = "Bir para birimi seçin.";
            IsValid = false;
            return;
        }

        if (EffectiveFrom is null)
        {
            ValidationMessage = "Geçerlilik başlangıcı zorunludur.";
            IsValid = false;
            return;
        }

        // The baseline is required only for storage-based pricing; for user-based pricing any
        // value, null included, passes.
        if (IsStorageBased && StorageGigabytesBaselineValue is null or <= 0)
        {
            ValidationMessage = "Depolama baz değeri (GB) 1 veya daha büyük bir sayı olmalıdır.";
            IsValid = false;
            return;
        }

        if (SelectedBillingCycle is null)
        {
            ValidationMessage = "Ödeme döngüsü (Aylık/Yıllık) seçilmelidir.";
            IsValid = false;
            return;
        }

        // Zero is an accepted VAT rate; only null and negative values fail.
        if (VatRatePercentValue is null or < 0)
        {
            ValidationMessage = "KDV oranı geçerli (0 veya daha büyük) bir sayı olmalıdır.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }

    /// <summary>
    /// A null amount becomes 0 here; Validate rejects null, so a validated form never reaches that
    /// branch.
    /// </summary>
    public decimal ToAmount() => (decimal)(AmountValue ?? 0);

    /// <summary>
    /// User-based prices send null even when the form still holds a baseline value.
    /// </summary>
    public int? ToStorageGigabytesBaseline() => IsStorageBased ? StorageGigabytesBaselineValue : null;

    public string? ToBillingCycle() => SelectedBillingCycle?.Value;

    /// <summary>
    /// Falls back to 20 when the rate is null, the same value the form starts with.
    /// </summary>
    public decimal ToVatRatePercent() => (decimal)(VatRatePercentValue ?? 20);

    /// <summary>
    /// EffectiveFrom must be set. The offset is the local zone's offset on that date, so local
    /// midnight at UTC+3 becomes midnight at +03:00 and daylight-saving changes are respected.
    /// </summary>
    public DateTimeOffset ToEffectiveFromOffset() =>
        new(
            EffectiveFrom!.Value,
            TimeZoneInfo.Local.GetUtcOffset(EffectiveFrom.Value));
}

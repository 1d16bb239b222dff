using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Backs the new payment form. Standalone (the payments page), the payment's tenant and subscription
/// are picked in the form; otherwise the caller already knows the subscription and the pickers are
/// hidden. IsValid and ValidationMessage are recomputed whenever a validated field changes.
/// </summary>
public sealed class PaymentAddViewModel : ViewModelBase
{
    /// <summary>
    /// Value is the stored method code; Label is what staff see. Same list as the edit form.
    /// </summary>
    public IReadOnlyList<PaymentMethodOption> MethodOptions { get; } = new[]
    {
        new PaymentMethodOption("Cash", "Nakit"),
        new PaymentMethodOption("BankTransfer", "Havale/EFT"),
        new PaymentMethodOption("CreditCard", "Kredi Kartı"),
        new PaymentMethodOption("Other", "Diğer"),
    };

    public PaymentAddViewModel()
    {
        // Runs once so a fresh form starts invalid with the amount message.
        Revalidate();
    }

    private bool isStandalone;

    /// <summary>
    /// True when the form is opened from the payments page and shows the tenant and subscription
    /// pickers; only then is a picked subscription required.
    /// </summary>
    public bool IsStandalone
    {
        get => isStandalone;
        set { if (SetProperty(ref isStandalone, value)) Revalidate(); }
    }

    private IReadOnlyList<TenantOption> tenantOptions = Array.Empty<TenantOption>();
    public IReadOnlyList<TenantOption> TenantOptions
    {
        get => tenantOptions;
        set => SetProperty(ref tenantOptions, value);
    }

    private IReadOnlyList<SubscriptionRow> allSubscriptions = Array.Empty<SubscriptionRow>();

    /// <summary>
    /// Every subscription the picker may offer; the list shown is narrowed to the selected tenant.
    /// </summary>
    public IReadOnlyList<SubscriptionRow> AllSubscriptions
    {
        get => allSubscriptions;
        set
        {
            if (SetProperty(ref allSubscriptions, value))
            {
                RebuildSubscriptionOptions();
            }
        }
    }

    private TenantOption? selectedTenant;
    public TenantOption? SelectedTenant
    {
        get => selectedTenant;
        set
        {
            if (SetProperty(ref selectedTenant, value))
            {
                RebuildSubscriptionOptions();
            }
        }
    }

    private IReadOnlyList<SubscriptionRow> subscriptionOptions = Array.Empty<SubscriptionRow>();

    /// <summary>
    /// The selected tenant's subscriptions, labelled by SubscriptionRow.PaymentPickerLabel.
    /// </summary>
    public IReadOnlyList<SubscriptionRow> SubscriptionOptions
    {
        get => subscriptionOptions;
        private set => SetProperty(ref subscriptionOptions, value);
    }

    private SubscriptionRow? selectedSubscriptionOption;

    /// <summary>
    /// Read by the caller after a standalone form confirmed; Validate refuses that form while it is
    /// null.
    /// </summary>
    public SubscriptionRow? SelectedSubscriptionOption
    {
        get => selectedSubscriptionOption;
        set { if (SetProperty(ref selectedSubscriptionOption, value)) Revalidate(); }
    }

    /// <summary>
    /// Presets the pickers from the page's filters: the tenant, then that tenant's subscription to
    /// the product. A null id, or one not offered, leaves that picker as it is.
    /// </summary>
    public void ApplyFilterDefaults(Guid? tenantId, Guid? productId)
    {
        if (tenantId is { } tenant)
        {
            SelectedTenant = TenantOptions.FirstOrDefault(o => o.TenantId == tenant) ?? SelectedTenant;
        }

        if (productId is { } product)
        {
            SelectedSubscriptionOption = SubscriptionOptions.FirstOrDefault(s => Guid.TryParse(s.ProductId, out var id) && id == product)
                ?? SelectedSubscriptionOption;
        }
    }

    private void RebuildSubscriptionOptions()
    {
        SubscriptionOptions = SelectedTenant is null
            ? Array.Empty<SubscriptionRow>()
            : AllSubscriptions
                .Where(s => Guid.TryParse(s.TenantId, out var id) && id == SelectedTenant.TenantId)
                .ToList();

        // A subscription of another tenant cannot stay selected.
        if (SelectedSubscriptionOption is not null && !SubscriptionOptions.Contains(SelectedSubscriptionOption))
        {
            SelectedSubscriptionOption = null;
        }
    }

    private double? amountValue;
    public double? AmountValue
    {
        get => amountValue;
        set { if (SetProperty(ref amountValue, value)) Revalidate(); }
    }

    /// <summary>
    /// The platform's default currency id; set it before CurrencyOptions so it can be preselected.
    /// </summary>
    public Guid? DefaultCurrencyId { get; set; }

    private IReadOnlyList<CurrencyRow> currencyOptions = Array.Empty<CurrencyRow>();

    /// <summary>
    /// While no currency is selected, assigning the options preselects DefaultCurrencyId, else TRY,
    /// else the first row.
    /// </summary>
    public IReadOnlyList<CurrencyRow> CurrencyOptions
    {
        get => currencyOptions;
        set
        {
            if (SetProperty(ref currencyOptions, value) && SelectedCurrency is null)
            {
                CurrencyRow? defaultCurrency = DefaultCurrencyId is { } id
                    ? value.FirstOrDefault(c => c.CurrencyId == id.ToString())
                    : null;
                SelectedCurrency = defaultCurrency
                    ?? value.FirstOrDefault(c => c.Code == "TRY")
                    ?? value.FirstOrDefault();
            }
        }
    }

    private CurrencyRow? selectedCurrency;
    public CurrencyRow? SelectedCurrency
    {
        get => selectedCurrency;
        set { if (SetProperty(ref selectedCurrency, value)) Revalidate(); }
    }

    public string Currency => SelectedCurrency?.Code ?? string.Empty;

    /// <summary>
    /// A new payment defaults to a one-month period starting today and is due seven days from
    /// today.
    /// </summary>
    private DateTime? billingPeriodStart = DateTime.Today;
    public DateTime? BillingPeriodStart
    {
        get => billingPeriodStart;
        set
        {
            if (SetProperty(ref billingPeriodStart, value))
            {
                // End follows start by one calendar month until it is set by hand.
                if (!billingPeriodEndManuallySet && value.HasValue)
                {
                    isAutoUpdatingBillingPeriodEnd = true;
                    BillingPeriodEnd = value.Value.AddMonths(1);
                    isAutoUpdatingBillingPeriodEnd = false;
                }

                Revalidate();
            }
        }
    }

    private bool billingPeriodEndManuallySet;
    private bool isAutoUpdatingBillingPeriodEnd;

    private DateTime? billingPeriodEnd = DateTime.Today.AddMonths(1);
    public DateTime? BillingPeriodEnd
    {
        get => billingPeriodEnd;
        set
        {
            if (SetProperty(ref billingPeriodEnd, value))
            {
                if (!isAutoUpdatingBillingPeriodEnd)
                {
                    billingPeriodEndManuallySet = true;
                }

                Revalidate();
            }
        }
    }

    private DateTime? dueAt = DateTime.Today.AddDays(7);
    public DateTime? DueAt
    {
        get => dueAt;
        set { if (SetProperty(ref dueAt, value)) Revalidate(); }
    }

    private PaymentMethodOption? selectedMethod;
    public PaymentMethodOption? SelectedMethod
    {
        get => selectedMethod;
        set { if (SetProperty(ref selectedMethod, value)) Revalidate(); }
    }

    public string Method => SelectedMethod?.Value ?? string.Empty;

    private string reference = string.Empty;
    public string Reference
    {
        get => reference;
        set { if (SetProperty(ref reference, value)) Revalidate(); }
    }

    private string note = string.Empty;
    public string Note
    {
        get => note;
        set => SetProperty(ref note, value);
    }

    private string? selectedFilePath;

    /// <summary>
    /// The receipt file to upload after the payment is created (optional); it is also previewed.
    /// </summary>
    public string? SelectedFilePath
    {
        get => selectedFilePath;
        set
        {
            if (SetProperty(ref selectedFilePath, value))
            {
                OnPropertyChanged(nameof(SelectedFileName));
                PreviewSourcePath = value;
            }
        }
    }

    public string SelectedFileName => string.IsNullOrEmpty(SelectedFilePath) ? "Belge seçilmedi (opsiyonel)." : Path.GetFileName(SelectedFilePath);

    private string? previewSourcePath;
    public string? PreviewSourcePath
    {
        get => previewSourcePath;
        private set { if (SetProperty(ref previewSourcePath, value)) { OnPropertyChanged(nameof(HasPreview)); OnPropertyChanged(nameof(HasNoPreview)); } }
    }

    public bool HasPreview => !string.IsNullOrEmpty(PreviewSourcePath);

    public bool HasNoPreview => !HasPreview;

    private string? validationMessage;
    public string? ValidationMessage
    {
        get => validationMessage;
        private set { if (SetProperty(ref validationMessage, value)) OnPropertyChanged(nameof(HasValidationMessage)); }
    }

    public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

    private bool isValid;
    public bool IsValid
    {
        get => isValid;
        private set => SetProperty(ref isValid, value);
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    /// <summary>
    /// The edit form's checks, preceded by the picked subscription when standalone; only the first
    /// failure is reported.
    /// </summary>
    private void Revalidate()
    {
        if (IsStandalone && SelectedSubscriptionOption is null)
        {
            SetValidation("Bir abonelik seçilmelidir.");
            return;
        }

        if (AmountValue is null or <= 0)
        {
            SetValidation("Tutar geçerli bir sayı olmalıdır.");
            return;
        }

        if (SelectedCurrency is null)
        {
            SetValidation("Para birimi seçilmelidir.");
            return;
        }

        if (BillingPeriodStart is null || BillingPeriodEnd is null || DueAt is null)
        {
            SetValidation("Fatura dönemi ve vade tarihi zorunludur.");
            return;
        }

        if (BillingPeriodEnd.Value.Date < BillingPeriodStart.Value.Date)
        {
            SetValidation("Fatura dönemi bitişi başlangıcından önce olamaz.");
            return;
        }

        if (SelectedMethod is null)
        {
            SetValidation("Yöntem seçilmelidir.");
            return;
        }

        if (string.IsNullOrWhiteSpace(Reference))
        {
            SetValidation("Referans girilmelidir.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message is null;
    }

    public decimal ToAmount() => (decimal)(AmountValue ?? 0);

    /// <summary>
    /// Call only after Validate returned true; each date gets the local offset of that date.
    /// </summary>
    public DateTimeOffset ToBillingPeriodStartOffset() => ToLocalOffset(BillingPeriodStart!.Value);

    public DateTimeOffset ToBillingPeriodEndOffset() => ToLocalOffset(BillingPeriodEnd!.Value);

    public DateTimeOffset ToDueAtOffset() => ToLocalOffset(DueAt!.Value);

    private static DateTimeOffset ToLocalOffset(DateTime local) => new(local, TimeZoneInfo.Local.GetUtcOffset(local));
}

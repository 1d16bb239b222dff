/*
 * Holds the state of a payment edit form and keeps a validation result up to date. Each setter
 * that affects validity calls Revalidate, which sets IsValid and one message for the first check
 * that fails. LoadFrom fills the form from a PaymentRow by matching currency and method against
 * option lists that must already be filled. The billing period end follows the start by one month
 * until the end is set by hand. A newly chosen file takes precedence over an existing document as
 * the preview, and the To* methods turn the local values back into a decimal and offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class PaymentEditViewModel : ViewModelBase
{
    /// <summary>
    /// LoadFrom matches row.Method against the Value strings, and Method exposes the selected
    /// Value; the labels are only for display.
    /// </summary>
    public IReadOnlyList<PaymentMethodOption> MethodOptions { get; } = new[]
    {
        new PaymentMethodOption("Cash", "Nakit"),
        new PaymentMethodOption("BankTransfer", "Havale/EFT"),
        new PaymentMethodOption("CreditCard", "Kredi Kartı"),
        new PaymentMethodOption("Other", "Diğer"),
    };

    public PaymentEditViewModel()
    {
        // A new form starts invalid with the amount message, because AmountValue is null, rather
        // than only having IsValid false with no message.
        Revalidate();
    }

    private double? amountValue;
    public double? AmountValue
    {
        get => amountValue;
        set { if (SetProperty(ref amountValue, value)) Revalidate(); }
    }

    private IReadOnlyList<CurrencyRow> currencyOptions = System.Array.Empty<CurrencyRow>();
    public IReadOnlyList<CurrencyRow> CurrencyOptions
    {
        get => currencyOptions;
        // Replacing the list does not revalidate or re-match SelectedCurrency, so fill it before
        // LoadFrom looks up the row's currency code.
        set => SetProperty(ref currencyOptions, value);
    }

    private CurrencyRow? selectedCurrency;
    public CurrencyRow? SelectedCurrency
    {
        get => selectedCurrency;
        set { if (SetProperty(ref selectedCurrency, value)) Revalidate(); }
    }

    public string Currency => SelectedCurrency?.Code ?? string.Empty;

    private System.DateTime? billingPeriodStart = System.DateTime.Today;
    public System.DateTime? BillingPeriodStart
    {
        get => billingPeriodStart;
        set
        {
            if (SetProperty(ref billingPeriodStart, value))
            {
                if (!billingPeriodEndManuallySet && value.HasValue)
                {
                    // The flag marks this as an automatic change, so the BillingPeriodEnd setter
                    // does not count it as a manual edit. For example, a start of 31 January gives
                    // an end of 28 February (29 in a leap year), because AddMonths clamps to the
                    // last day of the month.
                    isAutoUpdatingBillingPeriodEnd = true;
                    BillingPeriodEnd = value.Value.AddMonths(1);
                    isAutoUpdatingBillingPeriodEnd = false;
                }
                Revalidate();
            }
        }
    }

    /// <summary>
    /// Nothing resets this flag, so once it is set, later changes to the start no longer move the
    /// end.
    /// </summary>
    private bool billingPeriodEndManuallySet;
    private bool isAutoUpdatingBillingPeriodEnd;

    private System.DateTime? billingPeriodEnd = System.DateTime.Today.AddMonths(1);
    public System.DateTime? BillingPeriodEnd
    {
        get => billingPeriodEnd;
        set
        {
            if (SetProperty(ref billingPeriodEnd, value))
            {
                // In LoadFrom, the start setter first moves the end automatically; the explicit
                // end assignment that follows marks the end as manual only when SetProperty
                // reports a change.
                if (!isAutoUpdatingBillingPeriodEnd)
                {
                    billingPeriodEndManuallySet = true;
                }
                Revalidate();
            }
        }
    }

    private System.DateTime? dueAt = System.DateTime.Today.AddDays(7);
    public System.DateTime? DueAt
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

    public string? Method => SelectedMethod?.Value;

    private string? reference;
    public string? Reference
    {
        get => reference;
        set { if (SetProperty(ref reference, value)) Revalidate(); }
    }

    private string? note;
    public string? Note
    {
        get => note;
        // Note is free text that no check reads, so changing it does not revalidate.
        set => SetProperty(ref note, value);
    }

    private string subscriptionDisplayText = string.Empty;
    public string SubscriptionDisplayText
    {
        get => subscriptionDisplayText;
        private set => SetProperty(ref subscriptionDisplayText, value);
    }

    private int existingDocumentCount;
    public int ExistingDocumentCount
    {
        get => existingDocumentCount;
        set
        {
            if (SetProperty(ref existingDocumentCount, value))
            {
                OnPropertyChanged(nameof(HasExistingDocuments));
            }
        }
    }

    public bool HasExistingDocuments => ExistingDocumentCount > 0;

    private string? selectedFilePath;
    public string? SelectedFilePath
    {
        get => selectedFilePath;
        set
        {
            if (SetProperty(ref selectedFilePath, value))
            {
                OnPropertyChanged(nameof(SelectedFileName));
                // Choosing a file replaces any preview; clearing the path also clears the preview
                // and does not bring back the existing document.
                PreviewSourcePath = value;
            }
        }
    }

    public string SelectedFileName => string.IsNullOrEmpty(SelectedFilePath) ? "Yeni belge seçilmedi (opsiyonel)." : Path.GetFileName(SelectedFilePath);

    private string? previewSourcePath;
    public string? PreviewSourcePath
    {
        get => previewSourcePath;
        // Both flags are computed from this path, so both are announced on each change.
        private set { if (SetProperty(ref previewSourcePath, value)) { OnPropertyChanged(nameof(HasPreview)); OnPropertyChanged(nameof(HasNoPreview)); } }
    }

    public bool HasPreview => !string.IsNullOrEmpty(PreviewSourcePath);

    public bool HasNoPreview => !HasPreview;

    public void SetExistingDocumentPreview(string? localFilePath)
    {
        // The existing document is only previewed while no new file is selected, so calling this
        // after a selection has no effect.
        if (string.IsNullOrEmpty(SelectedFilePath))
        {
            PreviewSourcePath = localFilePath;
        }
    }

    public const string DekontDocumentTypeValue = "Receipt";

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

    public void LoadFrom(PaymentRow row)
    {
        AmountValue = (double)row.Amount;
        // Matching is by exact code. An unmatched code or an empty option list leaves the currency
        // unselected, and Revalidate then shows the currency message.
        SelectedCurrency = CurrencyOptions.FirstOrDefault(c => c.Code == row.Currency);
        // Stored offsets become local calendar dates with the time dropped; the To*Offset methods
        // turn them back into local midnight.
        BillingPeriodStart = row.BillingPeriodStart.LocalDateTime.Date;
        BillingPeriodEnd = row.BillingPeriodEnd.LocalDateTime.Date;
        DueAt = row.DueAtUtc.LocalDateTime.Date;
        // Same exact match for the method; an unknown value leaves no method selected.
        SelectedMethod = MethodOptions.FirstOrDefault(m => m.Value == row.Method);
        Reference = row.Reference;
        Note = row.Note;
        SubscriptionDisplayText = $"{row.TenantTitle} — {row.ProductName}";
        ExistingDocumentCount = row.DocumentCount;
    }

    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    /// <summary>
    /// The checks run in a fixed order and stop at the first failure, so only one message shows at
    /// a time; when every check passes, the message is cleared.
    /// </summary>
    private void Revalidate()
    {
        if (AmountValue is null or <= 0)
        {
            ValidationMessage = "Tutar geçerli bir sayı olmalıdır.";
            IsValid = false;
            return;
        }

        if (SelectedCurrency == null)
        {
            ValidationMessage = "Para birimi seçilmelidir.";
            IsValid = false;
            return;
        }

        // DueAt is only required to be present and is not compared with the billing period.
        if (BillingPeriodStart is null || BillingPeriodEnd is null || DueAt is null)
        {
            ValidationMessage = "Fatura dönemi ve vade tarihi zorunludur.";
            IsValid = false;
            return;
        }

        // Only calendar dates are compared, so an end equal to the start is accepted.
        if (BillingPeriodEnd.Value.Date < BillingPeriodStart.Value.Date)
        {
            ValidationMessage = "Fatura dönemi bitişi başlangıcından önce olamaz.";
            IsValid = false;
            return;
        }

        if (SelectedMethod is null)
        {
            ValidationMessage = "Yöntem seçilmelidir.";
            IsValid = false;
            return;
        }

        if (string.IsNullOrWhiteSpace(Reference))
        {
            ValidationMessage = "Referans girilmelidir.";
            IsValid = false;
            return;
        }

        ValidationMessage = null;
        IsValid = true;
    }

    /// <summary>
    /// Returns 0 when no amount is set; a validated form never reaches that case.
    /// </summary>
    public decimal ToAmount() => (decimal)(AmountValue ?? 0);

    /// <summary>
    /// The start date must be set, as Validate ensures; when it is null, .Value throws
    /// InvalidOperationException. The offset is the local zone's offset on that date, so a summer
    /// date gets the daylight-saving offset.
    /// </summary>
    public DateTimeOffset ToBillingPeriodStartOffset()
    {
        var local = BillingPeriodStart!.Value;
        return new DateTimeOffset(local, TimeZoneInfo.Local.GetUtcOffset(local));
    }

    public DateTimeOffset ToBillingPeriodEndOffset()
    {
        var local = BillingPeriodEnd!.Value;
        return new DateTimeOffset(local, TimeZoneInfo.Local.GetUtcOffset(local));
    }

    public DateTimeOffset ToDueAtOffset()
    {
        var local = DueAt!.Value;
        return new DateTimeOffset(local, TimeZoneInfo.Local.GetUtcOffset(local));
    }
}

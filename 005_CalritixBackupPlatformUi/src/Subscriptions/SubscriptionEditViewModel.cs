/*
 * Holds the editable state of one subscription. LoadFrom copies a SubscriptionRow into the
 * properties, and most setters rerun Revalidate so that ValidationMessage and IsValid track the
 * input live. ToSubscriptionEditRequest turns the result back into a request, with GB converted to
 * bytes and local dates to offsets. CurrencyOptions and StorageServerOptions must be filled before
 * LoadFrom, because it picks the selected currency and server by searching them.
 */
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed partial class SubscriptionEditViewModel : ViewModelBase
{
    private IReadOnlyList<StorageServerOption> storageServerOptions = Array.Empty<StorageServerOption>();
    private StorageServerOption? selectedStorageServer;
    private double? storageQuotaGbValue;
    private DateTime? startDate;
    private DateTime? endDate;

    private double? priceAmountValue;

    private IReadOnlyList<CurrencyRow> currencyOptions = Array.Empty<CurrencyRow>();
    private CurrencyRow? selectedPriceCurrency;
    private SubscriptionBillingCycleOption? selectedBillingCycle;
    private double? userLimitValue;
    private string? validationMessage;
    private bool isValid;
    private bool isStorageBasedProduct;
    private bool isUserBasedProduct;

    /// <summary>
    /// Fixed billing choices; the first entry is both the constructor's default and LoadFrom's
    /// fallback when the row's cycle matches none of them.
    /// </summary>
    public IReadOnlyList<SubscriptionBillingCycleOption> BillingCycleOptions { get; } = new[]
    {
        new SubscriptionBillingCycleOption("OneTime", "Tek Seferlik"),
        new SubscriptionBillingCycleOption("Monthly", "Aylık"),
        new SubscriptionBillingCycleOption("Yearly", "Yıllık")
    };

    public string TenantTitle { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    public SubscriptionEditViewModel()
    {
        selectedBillingCycle = BillingCycleOptions[0];
        // Starts invalid with the quota message, because StorageQuotaGbValue is still null.
        Revalidate();
    }

    public string HeaderText => $"'{TenantTitle} - {ProductName}' aboneliğini düzenle";

    public bool IsStorageServerRequired { get; set; }

    /// <summary>
    /// True for user-based products, or for storage-based ones whose quota is exactly 0 GB. With
    /// quota 0 the limit shows and must be above 0; with quota 10 it hides and no limit is sent.
    /// </summary>
    public bool IsUserLimitVisible =>
        isUserBasedProduct || (isStorageBasedProduct && StorageQuotaGbValue == 0);

    public IReadOnlyList<StorageServerOption> StorageServerOptions
    {
        get => storageServerOptions;
        set => SetProperty(ref storageServerOptions, value);
    }

    public StorageServerOption? SelectedStorageServer
    {
        get => selectedStorageServer;
        set
        {
            if (SetProperty(ref selectedStorageServer, value))
            {
                Revalidate();
            }
        }
    }

    public double? StorageQuotaGbValue
    {
        get => storageQuotaGbValue;
        set
        {
            if (SetProperty(ref storageQuotaGbValue, value))
            {
                // IsUserLimitVisible reads the quota, so it is re-announced here; the product kind
                // fields raise nothing when LoadFrom sets them.
                OnPropertyChanged(nameof(IsUserLimitVisible));
                Revalidate();
            }
        }
    }

    public DateTime? StartDate
    {
        get => startDate;
        set
        {
            if (SetProperty(ref startDate, value))
            {
                Revalidate();
            }
        }
    }

    public DateTime? EndDate
    {
        get => endDate;
        set
        {
            if (SetProperty(ref endDate, value))
            {
                Revalidate();
            }
        }
    }

    public double? PriceAmountValue
    {
        get => priceAmountValue;
        set
        {
            if (SetProperty(ref priceAmountValue, value))
            {
                Revalidate();
            }
        }
    }

    public IReadOnlyList<CurrencyRow> CurrencyOptions
    {
        get => currencyOptions;
        set => SetProperty(ref currencyOptions, value);
    }

    public CurrencyRow? SelectedPriceCurrency
    {
        get => selectedPriceCurrency;
        set
        {
            if (SetProperty(ref selectedPriceCurrency, value))
            {
                Revalidate();
            }
        }
    }

    public SubscriptionBillingCycleOption? SelectedBillingCycle
    {
        get => selectedBillingCycle;
        set => SetProperty(ref selectedBillingCycle, value);
    }

    public double? UserLimitValue
    {
        get => userLimitValue;
        set
        {
            if (SetProperty(ref userLimitValue, value))
            {
                Revalidate();
            }
        }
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
        Revalidate();
        return IsValid;
    }

    public void LoadFrom(SubscriptionRow row, bool isStorageBased, bool isUserBased)
    {
        TenantTitle = row.TenantTitle;
        ProductName = row.ProductName;
        IsStorageServerRequired = true;
        isStorageBasedProduct = isStorageBased;
        isUserBasedProduct = isUserBased;

        // Converts bytes to binary GB: 53687091200 / 1024 / 1024 / 1024 = 50.
        StorageQuotaGbValue = row.StorageQuotaBytes / 1024d / 1024d / 1024d;
        StartDate = row.StartDate?.LocalDateTime;
        EndDate = row.EndDate?.LocalDateTime;

        PriceAmountValue = row.PriceAmount.HasValue ? (double)row.PriceAmount.Value : null;

        // Picks the option whose Code equals the row's currency. If the row has none or nothing
        // matches, it falls back to the empty-Code option, and to null if that option is missing
        // too.
        SelectedPriceCurrency =
            (!string.IsNullOrWhiteSpace(row.PriceCurrency)
                ? (CurrencyOptions.FirstOrDefault(c => c.Code == row.PriceCurrency)
                    ?? CurrencyOptions.FirstOrDefault(c => string.IsNullOrEmpty(c.Code)))
                : CurrencyOptions.FirstOrDefault(c => string.IsNullOrEmpty(c.Code)));

        SelectedBillingCycle = BillingCycleOptions.FirstOrDefault(o => o.Value == row.BillingCycle) ?? BillingCycleOptions[0];

        UserLimitValue = row.UserLimit.HasValue ? row.UserLimit.Value : null;

        // Matches on the string form of the option id; a null or unmatched id leaves the selection
        // null, so Revalidate reports the missing server.
        SelectedStorageServer = row.AssignedStorageServerId == null
            ? null
            : StorageServerOptions.FirstOrDefault(o => o.StorageServerId.ToString() == row.AssignedStorageServerId);

        // HeaderText reads plain properties set above, so it must be announced by hand.
        OnPropertyChanged(nameof(HeaderText));
        Revalidate();
    }

    /// <summary>
    /// Truncates toward zero, so 1.5 GB gives 1610612736 and an empty quota gives 0.
    /// </summary>
    public long ToStorageQuotaBytes() =>
        (long)((StorageQuotaGbValue ?? 0d) * 1024d * 1024d * 1024d);

    /// <summary>
    /// Price fields are sent only when both amount and currency are present, and otherwise both are
    /// null. UserLimit is sent only while visible and is truncated, so 2.7 becomes 2. The billing
    /// cycle relies on the constructor and LoadFrom having set one.
    /// </summary>
    public SubscriptionEditRequest ToSubscriptionEditRequest() =>
        new()
        {
            ProductVersionId = null,
            StorageQuotaBytes = ToStorageQuotaBytes(),
            StartDate = ToDateTimeOffset(StartDate),
            EndDate = ToDateTimeOffset(EndDate),
            PriceAmount = HasPriceOverride ? (decimal?)PriceAmountValue : null,
            PriceCurrency = HasPriceOverride ? SelectedPriceCurrency!.Code : null,
            BillingCycle = SelectedBillingCycle!.Value,
            UserLimit = IsUserLimitVisible ? (int?)UserLimitValue : null,
            AssignedStorageServerId = SelectedStorageServer?.StorageServerId
        };

    /// <summary>
    /// An amount counts as entered once the price box is not empty; zero is a price like any other.
    /// </summary>
    private bool HasPriceAmount => PriceAmountValue != null;

    private bool HasPriceCurrency =>
        SelectedPriceCurrency != null && !string.IsNullOrEmpty(SelectedPriceCurrency.Code);

    /// <summary>
    /// An empty-Code currency means no currency, so a price needs a real code plus an amount.
    /// </summary>
    private bool HasPriceOverride => HasPriceAmount && HasPriceCurrency;

    /// <summary>
    /// Attaches the local offset in force on that specific date, so daylight saving is respected;
    /// null stays null.
    /// </summary>
    private static DateTimeOffset? ToDateTimeOffset(DateTime? value) =>
        value == null
            ? null
            : new DateTimeOffset(value.Value, TimeZoneInfo.Local.GetUtcOffset(value.Value));

    /// <summary>
    /// Checks run in a fixed order and stop at the first failure, so only one message shows at a
    /// time.
    /// </summary>
    private void Revalidate()
    {
        if (StorageQuotaGbValue == null || StorageQuotaGbValue < 0)
        {
            SetValidation("Depolama kotası geçerli bir sayı (GB, 0 veya daha büyük) olmalıdır.");
            return;
        }

        if (StartDate == null)
        {
            SetValidation("Başlangıç tarihi zorunludur.");
            return;
        }

        // Compares calendar dates only, so an end date on the start day passes, and a missing end
        // date is allowed.
        if (EndDate != null && EndDate.Value.Date < StartDate.Value.Date)
        {
            SetValidation("Bitiş tarihi başlangıç tarihinden önce olamaz.");
            return;
        }

        if (SelectedStorageServer == null)
        {
            SetValidation("Bir depolama sunucusu seçilmesi zorunludur.");
            return;
        }

        if (IsUserLimitVisible && (UserLimitValue == null || UserLimitValue <= 0))
        {
            SetValidation("Bu uygulama kullanıcı bazlı - geçerli bir kullanıcı limiti girin.");
            return;
        }

        // Fails when exactly one of amount and currency is entered; both empty or both set pass.
        if (HasPriceAmount != HasPriceCurrency)
        {
            SetValidation("Fiyat tutarı ve para birimi birlikte girilmeli ya da ikisi de boş bırakılmalıdır.");
            return;
        }

        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        IsValid = message == null;
    }
}

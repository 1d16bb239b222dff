/*
 * Backs a WPF form for adding a subscription: the operator picks a tenant, product, storage
 * server, capacity tier or user price plan, dates and price, and the view model turns these into a
 * SubscriptionEditRequest. Setters chain into each other: choosing a product starts an
 * asynchronous reload of the plan lists, and choosing a plan copies its price, currency and
 * billing cycle into the manual fields and derives the end date. Nearly every change ends in
 * Revalidate, which keeps ValidationMessage and IsValid set from the first rule that fails.
 * Pricing totals are computed on read, and RaisePricingSummaryChanged notifies all of them
 * together. Two commands open tenant and product dialogs inline, create the record through the
 * directory services, then append and select the new option.
 */
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Products;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.Tenants;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed partial class SubscriptionAddViewModel : ViewModelBase
{
    /// <summary>
    /// Maps a tenant id to the storage server suggested for it, where a null value means no
    /// suggestion. It is read only when SelectedTenant changes, so it has to be filled before a
    /// tenant is picked for the suggestion to apply.
    /// </summary>
    private IReadOnlyDictionary<Guid, Guid?> suggestedStorageServerByTenantId = new Dictionary<Guid, Guid?>();
    private readonly ITenantDirectoryService tenantDirectoryService;
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IRegionDirectoryService regionDirectoryService;
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly Func<TenantEditDialog> tenantEditDialogFactory;
    private readonly Func<ProductEditDialog> productEditDialogFactory;
    private readonly WindowThemeManager themeManager;
    private readonly IPlatformSessionStore sessionStore;
    private IReadOnlyList<TenantOption> tenantOptions = [];
    private TenantOption? selectedTenant;
    private IReadOnlyList<ProductOption> productOptions = [];
    private ProductOption? selectedProduct;
    private IReadOnlyList<StorageServerOption> storageServerOptions = [];
    private StorageServerOption? selectedStorageServer;
    /// <summary>
    /// Typed quota in GB, used only when the product is not storage-based; it starts at 100.
    /// </summary>
    private double? storageQuotaGbValue = 100L;
    private IReadOnlyList<StorageCapacityOption> storageCapacityOptions = [];
    private StorageCapacityOption? selectedStorageCapacity;
    private IReadOnlyList<UserPricePlanOption> userPricePlanOptions = [];
    private UserPricePlanOption? selectedUserPricePlan;
    /// <summary>
    /// Start defaults to today; the end date starts empty and is derived only when a plan with a
    /// monthly or yearly cycle is in play.
    /// </summary>
    private DateTime? startDate = DateTime.Today;
    private DateTime? endDate;
    private double? priceAmountValue;
    private IReadOnlyList<CurrencyRow> currencyOptions = [];
    private CurrencyRow? selectedPriceCurrency;
    private SubscriptionBillingCycleOption selectedBillingCycle;
    private double? userLimitValue = 1d;
    private string? validationMessage;
    private bool isValid;

    /// <summary>
    /// Each Value is what the request carries and what plan billing cycles are matched against; the
    /// constructor selects the first entry, OneTime, as the default.
    /// </summary>
    public IReadOnlyList<SubscriptionBillingCycleOption> BillingCycleOptions { get; } =
    [
        new SubscriptionBillingCycleOption("OneTime", "Tek Seferlik"),
        new SubscriptionBillingCycleOption("Monthly", "Aylık"),
        new SubscriptionBillingCycleOption("Yearly", "Yıllık"),
    ];

    public SubscriptionAddViewModel(
        ITenantDirectoryService tenantDirectoryService,
        IProductDirectoryService productDirectoryService,
        IRegionDirectoryService regionDirectoryService,
        ICountryDirectoryService countryDirectoryService,
        Func<TenantEditDialog> tenantEditDialogFactory,
        Func<ProductEditDialog> productEditDialogFactory,
        WindowThemeManager themeManager,
        IPlatformSessionStore sessionStore)
    {
        this.tenantDirectoryService = tenantDirectoryService;
        this.productDirectoryService = productDirectoryService;
        this.regionDirectoryService = regionDirectoryService;
        this.countryDirectoryService = countryDirectoryService;
        this.tenantEditDialogFactory = tenantEditDialogFactory;
        this.productEditDialogFactory = productEditDialogFactory;
        this.themeManager = themeManager;
        this.sessionStore = sessionStore;
        AddTenantCommand = new AsyncRelayCommand(AddTenantAsync);
        AddProductCommand = new AsyncRelayCommand(AddProductAsync);
        // The default cycle must be set before Revalidate, which reads SelectedBillingCycle.Value.
        selectedBillingCycle = BillingCycleOptions[0];
        // Validating in the constructor means IsValid is false and a message is shown for the
        // empty form from the start.
        Revalidate();
    }

    public AsyncRelayCommand AddTenantCommand { get; }

    public AsyncRelayCommand AddProductCommand { get; }

    public IReadOnlyList<TenantOption> TenantOptions
    {
        get => tenantOptions;
        set => SetProperty(ref tenantOptions, value);
    }

    /// <summary>
    /// The setter raises no change notification, and replacing the map does not re-suggest a server
    /// for a tenant that is already selected.
    /// </summary>
    public IReadOnlyDictionary<Guid, Guid?> SuggestedStorageServerByTenantId
    {
        get => suggestedStorageServerByTenantId;
        set => suggestedStorageServerByTenantId = value;
    }

    public TenantOption? SelectedTenant
    {
        get => selectedTenant;
        set
        {
            // Suggestion and revalidation happen only on a real change, so reselecting the same
            // tenant leaves the server untouched.
            if (SetProperty(ref selectedTenant, value))
            {
                // Only pre-select when the operator hasn't already chosen a server themselves.
                if (SelectedStorageServer is null &&
                    value is not null &&
                    suggestedStorageServerByTenantId.TryGetValue(value.TenantId, out Guid? serverId) &&
                    serverId is Guid resolvedServerId)
                {
                    // A suggested id that is not in StorageServerOptions is dropped without a
                    // message, so the options have to be loaded before the tenant is chosen.
                    StorageServerOption? match = StorageServerOptions.FirstOrDefault(o => o.StorageServerId == resolvedServerId);
                    if (match is not null)
                    {
                        SelectedStorageServer = match;
                    }
                }

                // Revalidate runs whether or not a suggestion was applied.
                Revalidate();
            }
        }
    }

    public IReadOnlyList<ProductOption> ProductOptions
    {
        get => productOptions;
        set => SetProperty(ref productOptions, value);
    }

    public ProductOption? SelectedProduct
    {
        get => selectedProduct;
        set
        {
            if (SetProperty(ref selectedProduct, value))
            {
                // The three visibility flags are computed from the product's flags, so they are
                // notified here by hand.
                OnPropertyChanged(nameof(IsCapacitySelectionVisible));
                OnPropertyChanged(nameof(IsUserLimitVisible));
                OnPropertyChanged(nameof(IsSeatLimitVisible));
                // Loading is started but not awaited. Its synchronous part clears both plan
                // selections before its first await, so Revalidate below already sees no plan
                // selected. The lists are filled later, once the product is confirmed to still be
                // the current one.
                _ = LoadPricePlanOptionsAsync(value);
                Revalidate();
            }
        }
    }

    /// <summary>
    /// A product can be both storage-based and user-based; where the two conflict, the capacity
    /// selection wins in the plan-derived values below.
    /// </summary>
    public bool IsCapacitySelectionVisible => SelectedProduct?.IsStorageBased ?? false;

    public bool IsUserLimitVisible => SelectedProduct?.IsUserBased ?? false;

    // User-limit-based OR an "unlimited-user" (Depolama Kapasitesi Yok) storage plan both collect a real
    // user cap. Regular size-based tiers stay hidden.
    public bool IsSeatLimitVisible => IsUserLimitVisible || (IsCapacitySelectionVisible && SelectedStorageCapacity is { IsManualEntry: true });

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
                Revalidate();
            }
        }
    }

    public IReadOnlyList<StorageCapacityOption> StorageCapacityOptions
    {
        get => storageCapacityOptions;
        // Only LoadPricePlanOptionsAsync fills this list.
        private set => SetProperty(ref storageCapacityOptions, value);
    }

    public StorageCapacityOption? SelectedStorageCapacity
    {
        get => selectedStorageCapacity;
        set
        {
            if (SetProperty(ref selectedStorageCapacity, value))
            {
                // Copying the plan into the price fields can set PriceAmountValue and
                // SelectedPriceCurrency, each of which revalidates. The notifications and
                // Revalidate that follow cover the case where nothing was copied.
                ApplyDerivedBillingFromSelectedPlan();
                OnPropertyChanged(nameof(IsPricePlanSelected));
                OnPropertyChanged(nameof(IsManualPricingEditable));
                OnPropertyChanged(nameof(IsSeatLimitVisible));
                RaisePricingSummaryChanged();
                Revalidate();
            }
        }
    }

    public IReadOnlyList<UserPricePlanOption> UserPricePlanOptions
    {
        get => userPricePlanOptions;
        // Only LoadPricePlanOptionsAsync fills this list.
        private set => SetProperty(ref userPricePlanOptions, value);
    }

    public UserPricePlanOption? SelectedUserPricePlan
    {
        get => selectedUserPricePlan;
        set
        {
            if (SetProperty(ref selectedUserPricePlan, value))
            {
                ApplyDerivedBillingFromSelectedPlan();
                OnPropertyChanged(nameof(IsPricePlanSelected));
                OnPropertyChanged(nameof(IsManualPricingEditable));
                RaisePricingSummaryChanged();
                Revalidate();
            }
        }
    }

    /// <summary>
    /// A price plan counts as selected only in the list that matches the product: the capacity list
    /// for storage-based products, otherwise the user plan list for user-based products. A product
    /// that is neither never has a plan selected.
    /// </summary>
    public bool IsPricePlanSelected => IsCapacitySelectionVisible ? SelectedStorageCapacity is not null : IsUserLimitVisible && SelectedUserPricePlan is not null;

    private string? SelectedPlanBillingCycle => IsCapacitySelectionVisible ? SelectedStorageCapacity?.BillingCycle : SelectedUserPricePlan?.BillingCycle;

    /// <summary>
    /// Manual pricing stays editable when no plan is chosen, or when the plan has no billing cycle,
    /// as the manual-entry capacity tier does.
    /// </summary>
    public bool IsManualPricingEditable => !IsPricePlanSelected || SelectedPlanBillingCycle is null;

    /// <summary>
    /// With no plan the VAT rate falls back to 0, so subtotal and total both equal the line price.
    /// </summary>
    private decimal SelectedPlanVatRatePercent => IsCapacitySelectionVisible ? SelectedStorageCapacity?.VatRatePercent ?? 0m : SelectedUserPricePlan?.VatRatePercent ?? 0m;

    private bool SelectedPlanIsVatIncluded => IsCapacitySelectionVisible ? SelectedStorageCapacity?.IsVatIncluded ?? false : SelectedUserPricePlan?.IsVatIncluded ?? false;

    // User-limit products are priced per user, so the unit price is multiplied by UserLimitValue;
    // every other plan counts as a single unit.
    private decimal PricingQuantity => IsUserLimitVisible ? (decimal)(UserLimitValue ?? 0d) : 1m;

    /// <summary>
    /// The summary appears only once a plan is chosen and the price is strictly positive, so a
    /// price of zero hides it.
    /// </summary>
    public bool HasPricingSummary => IsPricePlanSelected && PriceAmountValue is > 0d;

    public decimal SubtotalAmount
    {
        get
        {
            // Example with a price of 120 and 20% VAT included: the subtotal is 120 / 1.2 = 100.
            // For a user-based plan with a price of 10 and a limit of 5, the line price is 50
            // before VAT.
            decimal linePrice = (decimal)(PriceAmountValue ?? 0d) * PricingQuantity;
            return SelectedPlanIsVatIncluded ? linePrice / (1m + (SelectedPlanVatRatePercent / 100m)) : linePrice;
        }
    }

    public decimal TotalAmount
    {
        get
        {
            // Example with a price of 120 and 20% VAT not included: the total is 120 × 1.2 = 144,
            // and VatAmount is 144 − 120 = 24.
            decimal linePrice = (decimal)(PriceAmountValue ?? 0d) * PricingQuantity;
            return SelectedPlanIsVatIncluded ? linePrice : linePrice * (1m + (SelectedPlanVatRatePercent / 100m));
        }
    }

    public decimal VatAmount => TotalAmount - SubtotalAmount;

    private string SummaryCurrencyCode => SelectedPriceCurrency?.Code ?? string.Empty;

    public string SubtotalDisplay => $"{SubtotalAmount:N2} {SummaryCurrencyCode}";

    /// <summary>
    /// The 0.## format prints a rate of 20m as 20 and 7.5m as 7.5.
    /// </summary>
    public string VatDisplay => $"{VatAmount:N2} {SummaryCurrencyCode} (%{SelectedPlanVatRatePercent:0.##})";

    public string TotalDisplay => $"{TotalAmount:N2} {SummaryCurrencyCode}";

    /// <summary>
    /// All seven values are computed on read from the price, quantity, plan and currency, so any
    /// input that feeds them has to raise the whole group.
    /// </summary>
    private void RaisePricingSummaryChanged()
    {
        OnPropertyChanged(nameof(HasPricingSummary));
        OnPropertyChanged(nameof(SubtotalAmount));
        OnPropertyChanged(nameof(TotalAmount));
        OnPropertyChanged(nameof(VatAmount));
        OnPropertyChanged(nameof(SubtotalDisplay));
        OnPropertyChanged(nameof(VatDisplay));
        OnPropertyChanged(nameof(TotalDisplay));
    }

    public DateTime? StartDate
    {
        get => startDate;
        set
        {
            if (SetProperty(ref startDate, value))
            {
                // Bir fiyat planı seçiliyken bitiş tarihi kaç plan-periyodu (ay/yıl) kapsanacağından türetilir - elle değil.
                if (IsPricePlanSelected)
                {
                    // RecomputeEndDateFromCycle keeps the current end date unless the selected
                    // cycle is Monthly or Yearly. With no plan selected, moving the start date
                    // leaves the end date alone.
                    RecomputeEndDateFromCycle();
                }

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
                RaisePricingSummaryChanged();
                Revalidate();
            }
        }
    }

    public IReadOnlyList<CurrencyRow> CurrencyOptions
    {
        get => currencyOptions;
        set
        {
            // The default is applied only while no currency is chosen, so replacing the list later
            // keeps the earlier pick even if the new list lacks it.
            if (SetProperty(ref currencyOptions, value) && SelectedPriceCurrency is null)
            {
                // Defaults to the first currency in the list.
                SelectedPriceCurrency = value.FirstOrDefault();
            }
        }
    }

    public CurrencyRow? SelectedPriceCurrency
    {
        get => selectedPriceCurrency;
        set
        {
            if (SetProperty(ref selectedPriceCurrency, value))
            {
                RaisePricingSummaryChanged();
                Revalidate();
            }
        }
    }

    public SubscriptionBillingCycleOption SelectedBillingCycle
    {
        get => selectedBillingCycle;
        // Changing the cycle by itself only raises change notification. Its effect on validation
        // and on the end date appears at the next change that calls Revalidate or
        // RecomputeEndDateFromCycle.
        set => SetProperty(ref selectedBillingCycle, value);
    }

    public double? UserLimitValue
    {
        get => userLimitValue;
        set
        {
            if (SetProperty(ref userLimitValue, value))
            {
                RaisePricingSummaryChanged();
                Revalidate();
            }
        }
    }

    public string? ValidationMessage
    {
        get => validationMessage;
        private set
        {
            // HasValidationMessage is derived from the message, so it is notified along with it.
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

    /// <summary>
    /// Reruns every rule before returning, so callers get a result that matches the current fields.
    /// </summary>
    public bool Validate()
    {
        Revalidate();
        return IsValid;
    }

    public long ToStorageQuotaBytes()
    {
        // The manual-entry tier has a size of 0, so choosing it gives a quota of 0 bytes. A 500 GB
        // tier gives 500 × 1024³ = 536,870,912,000 bytes.
        if (IsCapacitySelectionVisible && SelectedStorageCapacity is { } capacity)
        {
            return capacity.Gb * 1024L * 1024L * 1024L;
        }

        // The typed quota is used for products without capacity selection; 1.5 GB gives
        // 1,610,612,736 bytes after truncation to long.
        return (long)((StorageQuotaGbValue ?? 0d) * 1024L * 1024L * 1024L);
    }

    public SubscriptionEditRequest ToSubscriptionEditRequest()
    {
        // ProductVersionId is always sent as null. The user limit is sent only when the seat field
        // is shown, and the explicit double-to-int conversion truncates, so 2.7 becomes 2. The
        // price and currency are sent only as a pair.
        return new SubscriptionEditRequest
        {
            ProductVersionId = null,
            StorageQuotaBytes = ToStorageQuotaBytes(),
            StartDate = ToDateTimeOffset(StartDate),
            EndDate = ToDateTimeOffset(EndDate),
            PriceAmount = HasPriceOverride ? (decimal?)PriceAmountValue : null,
            // Only a genuine pairing counts - see HasPriceOverride: a currency code is never attached
            // without an actual price to go with it.
            PriceCurrency = HasPriceOverride ? SelectedPriceCurrency!.Code : null,
            BillingCycle = SelectedBillingCycle.Value,
            UserLimit = IsSeatLimitVisible ? (int?)UserLimitValue : null,
            AssignedStorageServerId = SelectedStorageServer?.StorageServerId,
        };
    }

    // Whether the price box holds an amount; zero counts, an empty box does not.
    private bool HasPriceAmount => PriceAmountValue is not null;

    // Whether a currency with a non-empty code has been picked.
    private bool HasPriceCurrency => SelectedPriceCurrency is not null && !string.IsNullOrEmpty(SelectedPriceCurrency.Code);

    // A real override means BOTH an amount and a currency - an amount with no currency (or vice
    // versa) is never sent, so the server never saves a half-pair.
    private bool HasPriceOverride => HasPriceAmount && HasPriceCurrency;

    /// <summary>
    /// The offset is the local zone's offset on that date, so a summer date carries the
    /// daylight-saving offset and a winter date the standard one.
    /// </summary>
    private static DateTimeOffset? ToDateTimeOffset(DateTime? value)
    {
        return value is null
            ? null
            : new DateTimeOffset(value.Value, TimeZoneInfo.Local.GetUtcOffset(value.Value));
    }

    /// <summary>
    /// Both plan selections are cleared first, and each list the product cannot use is emptied, all
    /// before any await. Prices are then fetched once and split into capacity tiers and user plans.
    /// </summary>
    private async Task LoadPricePlanOptionsAsync(ProductOption? product)
    {
        // A new product selection invalidates any previously chosen plan, whichever list it came from.
        SelectedStorageCapacity = null;
        SelectedUserPricePlan = null;

        if (product is null)
        {
            StorageCapacityOptions = [];
            UserPricePlanOptions = [];
            return;
        }

        if (!product.IsStorageBased)
        {
            StorageCapacityOptions = [];
        }

        if (!product.IsUserBased)
        {
            UserPricePlanOptions = [];
        }

        // A product that is neither storage-based nor user-based needs no price lookup at all.
        if (!product.IsStorageBased && !product.IsUserBased)
        {
            return;
        }

        try
        {
            IReadOnlyList<ProductPriceRow> prices = await productDirectoryService.ListPricesAsync(product.ProductId).ConfigureAwait(true);
            // If the operator switched product during the fetch, these results belong to the old
            // product and are dropped instead of overwriting the new lists.
            if (!Equals(product, SelectedProduct))
            {
                return;
            }

            if (product.IsStorageBased)
            {
                // Only current rows with a storage size qualify, ordered by size and then billing cycle,
                // so each size × billing cycle pair is offered as its own option.
                List<StorageCapacityOption> tiers = prices
                    .Where(p => p.IsCurrent && p.StorageGigabytesBaseline is > 0)
                    .OrderBy(p => p.StorageGigabytesBaseline)
                    .ThenBy(p => p.BillingCycle)
                    .Select(p => new StorageCapacityOption(p.StorageGigabytesBaseline!.Value, p.Amount, p.Currency, p.BillingCycle, p.VatRatePercent, p.IsVatIncluded))
                    .ToList();

                // Always offered first for any storage-based product, for sizes that no priced tier covers.
                StorageCapacityOption unlimitedStorageOption = new(0, 0m, string.Empty, BillingCycle: null, VatRatePercent: 20m, IsVatIncluded: false, IsManualEntry: true);
                // The manual-entry tier always sits at index 0, ahead of the sorted tiers.
                StorageCapacityOptions = new[] { unlimitedStorageOption }.Concat(tiers).ToList();
            }

            if (product.IsUserBased)
            {
                // User plans are current rows with no storage size and a billing cycle, one option
                // per row, ordered by cycle.
                UserPricePlanOptions = prices
                    .Where(p => p.IsCurrent && p.StorageGigabytesBaseline is null && p.BillingCycle is not null)
                    .OrderBy(p => p.BillingCycle)
                    .Select(p => new UserPricePlanOption(p.BillingCycle!, p.Amount, p.Currency, p.VatRatePercent, p.IsVatIncluded))
                    .ToList();
            }
        }
        catch (InvalidOperationException)
        {
            // On a service failure the lists are cleared only if the product is still selected, so
            // a late error cannot wipe a newer product's plans.
            if (!Equals(product, SelectedProduct))
            {
                return;
            }

            StorageCapacityOptions = [];
            UserPricePlanOptions = [];
        }
    }

    /// <summary>
    /// Copies the chosen plan's amount, currency and billing cycle into the editable fields, then
    /// derives the end date. Each of these assignments goes through its setter, which triggers
    /// pricing notifications and revalidation.
    /// </summary>
    private void ApplyDerivedBillingFromSelectedPlan()
    {
        // The manual-entry tier ("Depolama Kapasitesi Yok") carries no real price, currency or billing
        // cycle - picking it must not overwrite whatever the operator typed into those fields.
        if (IsCapacitySelectionVisible && SelectedStorageCapacity is { IsManualEntry: true })
        {
            return;
        }

        // A storage-based product takes its values from the capacity tier, and any other product
        // from the user plan. With no plan, both values are null and the fields are left as they
        // are.
        decimal? amount = IsCapacitySelectionVisible ? SelectedStorageCapacity?.Amount : SelectedUserPricePlan?.UnitAmount;
        string? currencyCode = IsCapacitySelectionVisible ? SelectedStorageCapacity?.Currency : SelectedUserPricePlan?.Currency;

        if (amount is not null)
        {
            PriceAmountValue = (double)amount.Value;
        }

        if (currencyCode is not null)
        {
            CurrencyRow? currency = CurrencyOptions.FirstOrDefault(c => c.Code == currencyCode);
            // Only switch when the plan's currency is one of the offered rows.
            if (currency is not null)
            {
                // A plan currency that is not among CurrencyOptions leaves the current currency
                // selected.
                SelectedPriceCurrency = currency;
            }
        }

        string? cycleValue = SelectedPlanBillingCycle;
        if (cycleValue is null)
        {
            // A plan without a billing cycle keeps the operator's cycle and end date.
            return;
        }

        // If the plan's cycle matches none of the options, the previous cycle stays selected and
        // is still used for the end-date recompute below.
        SubscriptionBillingCycleOption? cycleOption = BillingCycleOptions.FirstOrDefault(o => o.Value == cycleValue);
        if (cycleOption is not null)
        {
            SelectedBillingCycle = cycleOption;
        }

        RecomputeEndDateFromCycle();
    }

    /// <summary>
    /// Sets the end date one month or one year after the start. Example: a start of 31 January with
    /// Monthly gives 28 or 29 February, and a start of 29 February with Yearly gives 28 February.
    /// Any other cycle keeps the current end date.
    /// </summary>
    private void RecomputeEndDateFromCycle()
    {
        if (StartDate is null)
        {
            return;
        }

        DateTime? derived = SelectedBillingCycle.Value switch
        {
            "Yearly" => StartDate.Value.AddYears(1),
            "Monthly" => StartDate.Value.AddMonths(1),
            _ => endDate,
        };

        // The field is written directly and notified, which skips the EndDate setter's Revalidate.
        // Every caller revalidates right after this call.
        endDate = derived;
        OnPropertyChanged(nameof(EndDate));
    }

    /// <summary>
    /// Rules are checked in a fixed order: tenant, product, capacity or typed quota, dates, server,
    /// seat limit, user plan, then the price pair. Only the first failure is reported. Each failure
    /// returns immediately, so later rules are skipped.
    /// </summary>
    private void Revalidate()
    {
        if (SelectedTenant is null)
        {
            SetValidation("Bir kiracı seçin.");
            return;
        }

        if (SelectedProduct is null)
        {
            SetValidation("Bir uygulama seçin.");
            return;
        }

        // Storage-based products are validated on their capacity choice, and the typed GB quota is
        // checked only for other products.
        if (IsCapacitySelectionVisible)
        {
            if (SelectedStorageCapacity is null)
            {
                SetValidation("Bu uygulama depolama bazlı - tanımlı bir kapasite seçin (gerçek bir GB kademesi ya da Depolama Kapasitesi Yok).");
                return;
            }

            // Only the manual catch-all ("Depolama Kapasitesi Yok") needs a billing cycle, price and
            // currency typed in here, since it is itself priced at 0.00.
            if (SelectedStorageCapacity.IsManualEntry)
            {
                // The default OneTime cycle fails here, so the manual tier forces a Monthly or
                // Yearly choice.
                if (SelectedBillingCycle.Value is not ("Monthly" or "Yearly"))
                {
                    SetValidation("Depolama Kapasitesi Yok seçiliyken Faturalama Periyodu (Aylık/Yıllık) seçilmesi zorunludur.");
                    return;
                }

                if (!HasPriceAmount || !HasPriceCurrency)
                {
                    SetValidation("Depolama Kapasitesi Yok seçiliyken Fiyat ve Para Birimi girilmesi zorunludur.");
                    return;
                }
            }
        }
        else if (StorageQuotaGbValue is null or <= 0d)
        {
            SetValidation("Depolama kotası geçerli bir sayı (GB) olmalıdır.");
            return;
        }

        if (StartDate is null)
        {
            SetValidation("Başlangıç tarihi zorunludur.");
            return;
        }

        // Only calendar dates are compared, so an end date on the same day as the start passes.
        if (EndDate is not null && EndDate.Value.Date < StartDate.Value.Date)
        {
            SetValidation("Bitiş tarihi başlangıç tarihinden önce olamaz.");
            return;
        }

        if (SelectedStorageServer is null)
        {
            SetValidation("Bir depolama sunucusu seçilmesi zorunludur.");
            return;
        }

        // Seat limits apply to user-based products and to the manual-entry storage tier; zero,
        // negative or empty values fail.
        if (IsSeatLimitVisible && UserLimitValue is null or <= 0d)
        {
            SetValidation("Kullanıcı limiti uygulanan bir abonelik - geçerli bir kullanıcı limiti girin.");
            return;
        }

        if (IsUserLimitVisible && SelectedUserPricePlan is null)
        {
            SetValidation("Bu uygulama kullanıcı bazlı - tanımlı bir fiyat planı (Aylık/Yıllık) seçin.");
            return;
        }

        // An amount with no currency (or vice versa) would be sent as a half-pair - reject it here
        // with an operator-facing message instead.
        if (HasPriceAmount != HasPriceCurrency)
        {
            SetValidation("Fiyat tutarı ve para birimi birlikte girilmeli ya da ikisi de boş bırakılmalıdır.");
            return;
        }

        // A null message marks the form valid and clears the shown message.
        SetValidation(null);
    }

    private void SetValidation(string? message)
    {
        ValidationMessage = message;
        // IsValid is true exactly when no message is set.
        IsValid = message is null;
    }

    /// <summary>
    /// Opens the tenant dialog after filling its region and country lists. If the dialog is
    /// confirmed, the tenant is created, appended to TenantOptions and selected.
    /// </summary>
    private async Task AddTenantAsync(CancellationToken cancellationToken)
    {
        TenantEditDialog dialog = tenantEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // The dialog is owned by the active window, falling back to the main window.
        dialog.Owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            ?? System.Windows.Application.Current?.MainWindow;
        // The cast assumes the factory's dialog carries a TenantEditViewModel as its DataContext.
        TenantEditViewModel dialogViewModel = (TenantEditViewModel)dialog.DataContext;

        try
        {
            // Regions are listed including inactive ones, while countries below are listed active
            // only.
            IReadOnlyList<RegionRow> regions = await regionDirectoryService.ListAsync(onlyActive: false, cancellationToken).ConfigureAwait(true);
            dialogViewModel.RegionOptions = regions.Select(r => new RegionOption(Guid.Parse(r.RegionId), r.Name)).ToList();
        }
        catch (InvalidOperationException)
        {
            // Bölge listesi alınamazsa RegionOptions başlangıç değerinde kalır.
        }

        try
        {
            // The tenant's country (and through it province and district) is picked from these.
            IReadOnlyList<CountryRow> countries = await countryDirectoryService.ListAsync(onlyActive: true, cancellationToken).ConfigureAwait(true);
            dialogViewModel.CountryOptions = countries.Select(c => new CountryOption(Guid.Parse(c.CountryId), c.Name)).ToList();
        }
        catch (InvalidOperationException)
        {
            // Ülke listesi alınamazsa CountryOptions başlangıç değerinde kalır.
        }

        // A null result from ShowDialog counts as a cancel.
        if (!dialog.ShowDialog().GetValueOrDefault())
        {
            return;
        }

        try
        {
            TenantRow created = await tenantDirectoryService.CreateAsync(dialogViewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            var newOption = new TenantOption(Guid.Parse(created.TenantId), created.Title);
            TenantOptions = [.. TenantOptions, newOption];
            // Selecting the new tenant runs the server suggestion and revalidation in the
            // SelectedTenant setter.
            SelectedTenant = newOption;
        }
        catch (InvalidOperationException ex)
        {
            // The error is shown through ValidationMessage without changing IsValid, and the next
            // Revalidate replaces it.
            ValidationMessage = ex.Message;
        }
    }

    // Categories loaded for the inline product dialog, extended with any category created from here.
    private List<ProductCategoryOption> productCategoryOptions = [];

    /// <summary>
    /// Opens the product dialog with freshly loaded categories. If the dialog is confirmed, the
    /// category is resolved or created, then the product is created, appended to ProductOptions and
    /// selected.
    /// </summary>
    private async Task AddProductAsync(CancellationToken cancellationToken)
    {
        ProductEditDialog dialog = productEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            ?? System.Windows.Application.Current?.MainWindow;
        ProductEditViewModel dialogViewModel = (ProductEditViewModel)dialog.DataContext;

        try
        {
            // The loaded list is cached in a field so ResolveCategoryIdAsync can match typed
            // names. Unlike the tenant dialog, a load failure here aborts before the dialog opens.
            productCategoryOptions = (await productDirectoryService.ListCategoriesAsync(cancellationToken).ConfigureAwait(true)).ToList();
            dialogViewModel.CategoryOptions = productCategoryOptions;
        }
        catch (InvalidOperationException ex)
        {
            ValidationMessage = ex.Message;
            return;
        }

        if (dialog.ShowDialog().GetValueOrDefault() is false)
        {
            return;
        }

        // A null id means category creation failed, or nothing was chosen or typed, and the
        // product is not created.
        Guid? categoryId = await ResolveCategoryIdAsync(dialogViewModel, cancellationToken).ConfigureAwait(true);
        if (categoryId is null)
        {
            return;
        }

        try
        {
            ProductRow created = await productDirectoryService.CreateAsync(dialogViewModel.ToRequest(categoryId.Value), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            var newOption = new ProductOption(Guid.Parse(created.ProductId), created.Name, created.PricingBasis);
            ProductOptions = [.. ProductOptions, newOption];
            // Selecting the new product starts its plan load through the SelectedProduct setter.
            SelectedProduct = newOption;
        }
        catch (InvalidOperationException ex)
        {
            ValidationMessage = ex.Message;
        }
    }

    /// <summary>
    /// Resolution order: the selected category if its name matches the typed text, ignoring case;
    /// the selected category, or null, when nothing is typed; a cached category whose name matches;
    /// otherwise a newly created one. Example: the typed text "Backup " trims to "Backup", which
    /// matches a selected "backup" and returns its id.
    /// </summary>
    private async Task<Guid?> ResolveCategoryIdAsync(ProductEditViewModel dialogViewModel, CancellationToken cancellationToken)
    {
        string? typedName = dialogViewModel.CategoryText?.Trim();

        if (dialogViewModel.SelectedCategory is not null &&
            string.Equals(dialogViewModel.SelectedCategory.Name, typedName, StringComparison.OrdinalIgnoreCase))
        {
            return dialogViewModel.SelectedCategory.CategoryId;
        }

        if (string.IsNullOrWhiteSpace(typedName))
        {
            return dialogViewModel.SelectedCategory?.CategoryId;
        }

        ProductCategoryOption? existing = productCategoryOptions.FirstOrDefault(c => string.Equals(c.Name, typedName, StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            return existing.CategoryId;
        }

        try
        {
            ProductCategoryOption created = await productDirectoryService.CreateCategoryAsync(typedName, cancellationToken).ConfigureAwait(true);
            // The new category is added to the cached list so a later lookup by the same name
            // finds it.
            productCategoryOptions = [.. productCategoryOptions, created];
            return created.CategoryId;
        }
        catch (InvalidOperationException ex)
        {
            ValidationMessage = ex.Message;
            return null;
        }
    }

    private Guid CurrentPlatformUserId()
    {
        // Returns Guid.Empty when no session is current.
        return sessionStore.Current?.UserId ?? Guid.Empty;
    }

    // A blank currency row meaning "no price override": the product's own current price is used.
    public static CurrencyRow NoPriceOverrideCurrencyOption { get; } = new()
    {
        CurrencyId = string.Empty,
        Code = string.Empty,
        Name = "Yok (ürünün güncel fiyatı kullanılır)",
        Symbol = string.Empty,
        RateSource = "Manual",
        IsActive = true,
    };
}

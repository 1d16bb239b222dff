/*
 * Builds a per-tenant report by loading four service lists at the same time and joining them in
 * memory by tenant id. Payments reach their tenant through the subscription id. The full result is
 * kept in allRows, while Rows holds the filtered subset that the view shows. Each refresh rebuilds
 * the region and product options and restores the previous selections by id. The selection setters
 * refilter right away, except while a refresh is rebuilding the options.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Her kiracı için abonelikleri, storage kullanımını, kullanıcı sayısını ve gecikmiş ödemeleri
/// paralel yüklenen listelerden tek satırda birleştirip gösterir; bölge ve ürün seçiciyle
/// süzülür. Manuel Yenile ile yüklenir.
/// </summary>
public sealed class TenantReportViewModel : ViewModelBase
{
    private readonly ITenantDirectoryService tenantDirectoryService;
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly IStorageUsageService storageUsageService;
    private readonly IPaymentDirectoryService paymentDirectoryService;

    /// <summary>
    /// Unfiltered master list, replaced as a whole on each refresh. ApplyFilter rebuilds Rows from
    /// it, so it must be filled before filtering can show anything.
    /// </summary>
    private readonly List<TenantReportRow> allRows = [];
    private bool hasItems;
    private string statusMessage = "Kiracı raporu henüz yüklenmedi.";
    /// <summary>
    /// While true, the selection setters skip ApplyFilter, so a refresh filters once at the end
    /// rather than after each option change.
    /// </summary>
    private bool isBulkUpdating;
    private NamedFilterOption selectedRegion = NamedFilterOption.All;
    private NamedFilterOption selectedProduct = NamedFilterOption.All;

    public TenantReportViewModel(
        ITenantDirectoryService tenantDirectoryService,
        ISubscriptionDirectoryService subscriptionDirectoryService,
        IStorageUsageService storageUsageService,
        IPaymentDirectoryService paymentDirectoryService)
    {
        this.tenantDirectoryService = tenantDirectoryService;
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.storageUsageService = storageUsageService;
        this.paymentDirectoryService = paymentDirectoryService;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    public ObservableCollection<TenantReportRow> Rows { get; } = [];

    public ObservableCollection<NamedFilterOption> RegionOptions { get; } = [];

    public ObservableCollection<NamedFilterOption> ProductOptions { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public NamedFilterOption SelectedRegion
    {
        get => selectedRegion;
        set
        {
            // A null assignment falls back to All, so ApplyFilter can always read
            // SelectedRegion.Id. Filtering reruns only when SetProperty reports a real change.
            value ??= NamedFilterOption.All;
            if (SetProperty(ref selectedRegion, value) && !isBulkUpdating)
            {
                ApplyFilter();
            }
        }
    }

    public NamedFilterOption SelectedProduct
    {
        get => selectedProduct;
        set
        {
            value ??= NamedFilterOption.All;
            if (SetProperty(ref selectedProduct, value) && !isBulkUpdating)
            {
                ApplyFilter();
            }
        }
    }

    public bool HasItems
    {
        get => hasItems;
        private set => SetProperty(ref hasItems, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kiracı raporu yükleniyor...";

        try
        {
            var tenantsTask = tenantDirectoryService.ListAsync(cancellationToken);
            var subscriptionsTask = subscriptionDirectoryService.ListAsync(cancellationToken);
            var storageUsageTask = storageUsageService.ListAsync(cancellationToken);
            var paymentsTask = paymentDirectoryService.ListAllAsync(cancellationToken);
            // All four calls start before the await, so they run concurrently, and the .Result
            // reads below do not block. ConfigureAwait(true) resumes on the captured context,
            // where the observable collections are then modified.
            await Task.WhenAll(tenantsTask, subscriptionsTask, storageUsageTask, paymentsTask).ConfigureAwait(true);

            var tenants = tenantsTask.Result;
            var subscriptions = subscriptionsTask.Result;
            var storageUsages = storageUsageTask.Result;
            var payments = paymentsTask.Result;

            // Lookups return an empty sequence for a missing key, so a tenant with no
            // subscriptions or storage records gets zero counts instead of an error.
            var subscriptionsByTenant = subscriptions.ToLookup(s => s.TenantId);
            var storageUsageByTenant = storageUsages.ToLookup(u => u.TenantId);
            // Maps each subscription id to a tenant id. If a subscription id repeats, the first
            // record's tenant wins. Payments whose subscription id is unknown are dropped by the
            // ContainsKey check.
            var subscriptionTenantLookup = subscriptions
                .GroupBy(s => s.SubscriptionId)
                .ToDictionary(g => g.Key, g => g.First().TenantId);
            var overduePaymentsByTenant = payments
                .Where(p => p.Status == "Overdue" && subscriptionTenantLookup.ContainsKey(p.SubscriptionId))
                .ToLookup(p => subscriptionTenantLookup[p.SubscriptionId]);

            var built = tenants.Select(tenant =>
            {
                // Status matching is exact and case-sensitive, so only subscriptions marked
                // "Active" count.
                var activeSubscriptions = subscriptionsByTenant[tenant.TenantId]
                    .Where(s => s.Status == "Active")
                    .ToList();

                var overduePaymentsForTenant = overduePaymentsByTenant[tenant.TenantId].ToList();
                var activeRenewalDates = activeSubscriptions
                    .Where(s => s.RenewalDate.HasValue)
                    .Select(s => s.RenewalDate!.Value)
                    .ToList();

                // Storage adds sync usage to backup usage, with a missing backup value counted as
                // 0. For example, records (10, null) and (5, 2.5) total 17.5 GB. The renewal date
                // is the earliest among active subscriptions, or null if none has one.
                return new TenantReportRow
                {
                    TenantId = tenant.TenantId,
                    Title = tenant.Title,
                    StatusText = tenant.StatusText,
                    RegionDisplay = tenant.LocationDisplay,
                    RegionId = tenant.RegionId,
                    ActiveSubscriptionCount = activeSubscriptions.Count,
                    ProductNamesDisplay = activeSubscriptions.Count == 0
                        ? "-"
                        : string.Join(", ", activeSubscriptions.Select(s => s.ProductName).Distinct()),
                    ActiveProductIds = [.. activeSubscriptions.Select(s => s.ProductId).Distinct()],
                    TotalStorageUsedGb = storageUsageByTenant[tenant.TenantId].Sum(u => u.SyncUsedGb + (u.BackupUsedGb ?? 0)),
                    NearestRenewalDate = activeRenewalDates.Count > 0 ? activeRenewalDates.Min() : null,
                    UserCount = tenant.UserCount,
                    MaxUsers = tenant.MaxUsers,
                    OverduePaymentCount = overduePaymentsForTenant.Count,
                    OverdueAmountDisplay = FormatOverdueAmount(overduePaymentsForTenant),
                };
            }).ToList();

            isBulkUpdating = true;
            // The previous ids are captured before the option lists are cleared, so the selections
            // can be matched again afterwards.
            var previousRegionId = SelectedRegion.Id;
            var previousProductId = SelectedProduct.Id;

            allRows.Clear();
            allRows.AddRange(built);

            RegionOptions.Clear();
            RegionOptions.Add(NamedFilterOption.All);
            // Tenants without a RegionId get no option, and the region name falls back to the id.
            // Distinct works on the id/name pair, so one id seen with two different names gives
            // two entries.
            foreach (var region in tenants
                .Where(t => t.RegionId is not null)
                .Select(t => (t.RegionId!, Name: t.RegionName ?? t.RegionId!))
                .Distinct()
                .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase))
            {
                RegionOptions.Add(NamedFilterOption.For(region.Item1, region.Item2));
            }

            ProductOptions.Clear();
            ProductOptions.Add(NamedFilterOption.All);
            // Product options come only from active subscriptions of all tenants, which matches
            // what ActiveProductIds holds on the rows.
            foreach (var product in subscriptions
                .Where(s => s.Status == "Active")
                .Select(s => (s.ProductId, s.ProductName))
                .Distinct()
                .OrderBy(p => p.ProductName, StringComparer.OrdinalIgnoreCase))
            {
                ProductOptions.Add(NamedFilterOption.For(product.ProductId, product.ProductName));
            }

            // The backing field is written directly so the setter's filtering is bypassed. If the
            // old id is no longer offered, the selection falls back to All. OnPropertyChanged lets
            // the selector show the restored value.
            selectedRegion = RegionOptions.FirstOrDefault(o => o.Id == previousRegionId) ?? NamedFilterOption.All;
            OnPropertyChanged(nameof(SelectedRegion));
            selectedProduct = ProductOptions.FirstOrDefault(o => o.Id == previousProductId) ?? NamedFilterOption.All;
            OnPropertyChanged(nameof(SelectedProduct));

            isBulkUpdating = false;
            // Runs the single deferred filter pass for this refresh.
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is turned into a status message. Any other exception
            // leaves this method.
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Both filters combine as AND. A selection whose Id is null applies no filtering. The deferred
    /// Where clauses are enumerated right away by the loop below.
    /// </summary>
    private void ApplyFilter()
    {
        IEnumerable<TenantReportRow> filtered = allRows;

        if (SelectedRegion.Id is not null)
        {
            filtered = filtered.Where(r => r.RegionId == SelectedRegion.Id);
        }

        if (SelectedProduct.Id is not null)
        {
            filtered = filtered.Where(r => r.ActiveProductIds.Contains(SelectedProduct.Id));
        }

        Rows.Clear();
        foreach (var row in filtered)
        {
            Rows.Add(row);
        }

        HasItems = Rows.Count > 0;
        // Tells "nothing loaded" apart from "nothing matches the current filter" by checking
        // allRows.
        StatusMessage = Rows.Count > 0
            ? $"{Rows.Count} kiracı."
            : allRows.Count > 0 ? "Filtreyle eşleşen kiracı yok." : "Henüz kiracı verisi yok.";
    }

    /// <summary>
    /// Sums the amounts per currency, formats each total with N2 in the current culture, and sorts
    /// the resulting texts. For example, 100 USD, 50 EUR and 25 USD give "125.00 USD + 50.00 EUR",
    /// ordered by the text's leading digits, not by currency.
    /// </summary>
    private static string FormatOverdueAmount(IReadOnlyList<PaymentRow> overduePayments)
    {
        if (overduePayments.Count == 0)
        {
            return "-";
        }

        var parts = overduePayments
            .GroupBy(p => p.Currency)
            .Select(g => $"{g.Sum(p => p.Amount):N2} {g.Key}")
            .OrderBy(text => text, StringComparer.OrdinalIgnoreCase);

        return string.Join(" + ", parts);
    }
}

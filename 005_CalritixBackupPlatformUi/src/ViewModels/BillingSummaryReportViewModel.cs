using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Tenant-bazli faturalama ozeti: aktif urun adlari, yaklasan en yakin yenileme
/// tarihi ve vadesi gecmis odeme sayisi/tutari. Urun secilince izgara o urune
/// aktif aboneligi olan kiracilara filtrelenir; "Tum urunler" secilirse tum
/// kiracilar gosterilir.
/// </summary>
public sealed class BillingSummaryReportViewModel : ViewModelBase
{
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly IPaymentDirectoryService paymentDirectoryService;

    // Filtrelenmemis (tum kiracilar) ozet kayitlari; SelectedProduct degisikliginde
    // Rows yeniden bu listeden filtrelenir (backend cagrisi yok).
    private readonly List<BillingSummaryRow> allRows = new();

    private string statusMessage = "Faturalama özeti henüz yüklenmedi.";
    private bool hasItems;
    private bool isBulkUpdating;

    // Varsayilan "Tum urunler" (Id=null) — kullanici degistirene kadar tum kiracilar
    // gosterilir.
    private NamedFilterOption selectedProduct = NamedFilterOption.All;

    public BillingSummaryReportViewModel(
        ISubscriptionDirectoryService subscriptionDirectoryService,
        IPaymentDirectoryService paymentDirectoryService)
    {
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.paymentDirectoryService = paymentDirectoryService;
        this.RefreshCommand = new AsyncRelayCommand(this.RefreshAsync);
    }

    public ObservableCollection<BillingSummaryRow> Rows { get; } = new();

    // Urun filtre combosunun secenekleri: "Tum urunler" + aktif aboneliklerden turemis
    // urunler.
    public ObservableCollection<NamedFilterOption> ProductOptions { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    // null atanirsa "Tum urunler" -> filtre yok (tum satirlar);
    // aksi halde o ProductId'ye aktif aboneligi olan kiracilar.
    public NamedFilterOption SelectedProduct
    {
        get => this.selectedProduct;
        set
        {
            if (value is null)
            {
                value = NamedFilterOption.All;
            }

            // SetProperty returns false when the value is unchanged, so re-selecting the same
            // option skips refiltering.
            if (!this.SetProperty(ref this.selectedProduct, value))
            {
                return;
            }

            // Toplu guncelleme sirasinda ApplyFilter atlanir; RefreshAsync
            // guncelleme bitince filtreyi kendisi uygular.
            if (!this.isBulkUpdating)
            {
                this.ApplyFilter();
            }
        }
    }

    public bool HasItems
    {
        get => this.hasItems;
        private set => this.SetProperty(ref this.hasItems, value);
    }

    public string StatusMessage
    {
        get => this.statusMessage;
        private set => this.SetProperty(ref this.statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        this.StatusMessage = "Faturalama özeti yükleniyor...";
        try
        {
            // Mevcut API yuzeyi yalnizca TUM abonelikleri ve tum odemeleri dondurur
            // (kiraci-bazli sorgu yok) — ikisi de bu adimda TEK KEZ cagrilir, urun
            // secimi degistikce SADECE buradaki tam liste uzerinde client-side filtre
            // uygulanir; her secim icin yeniden backend cagrisi yapilmaz.
            Task<IReadOnlyList<SubscriptionRow>> subscriptionsTask = this.subscriptionDirectoryService.ListAsync(cancellationToken);
            Task<IReadOnlyList<PaymentRow>> paymentsTask = this.paymentDirectoryService.ListAllAsync(cancellationToken);
            // Both lists are fetched in parallel; awaiting WhenAll before reading Result keeps
            // Result from blocking, and resuming on the captured context keeps the collection
            // updates below on the UI thread.
            await Task.WhenAll(subscriptionsTask, paymentsTask).ConfigureAwait(true);
            IReadOnlyList<SubscriptionRow> subscriptions = subscriptionsTask.Result;
            IReadOnlyList<PaymentRow> allPayments = paymentsTask.Result;

            // Odemeler yalnizca SubscriptionId tasir; vadesi gecmis odemeleri kiraciya
            // gruplamak icin SubscriptionId -> TenantId eslemesi kurulur.
            ILookup<string, SubscriptionRow> subscriptionsByTenant = subscriptions.ToLookup(s => s.TenantId);

            // A subscription id can repeat in the list, so rows are grouped first and the first
            // tenant wins; ToDictionary alone would throw on a duplicate key.
            Dictionary<string, string> subscriptionTenantLookup = subscriptions
                .GroupBy(s => s.SubscriptionId)
                .ToDictionary(g => g.Key, g => g.First().TenantId);

            // Overdue payments whose subscription is not in the list are dropped, since they
            // cannot be mapped to a tenant and the indexer would throw.
            ILookup<string, PaymentRow> overduePaymentsByTenant = allPayments
                .Where(p => p.Status == "Overdue" && subscriptionTenantLookup.ContainsKey(p.SubscriptionId))
                .ToLookup(p => subscriptionTenantLookup[p.SubscriptionId]);

            List<BillingSummaryRow> rows = subscriptionsByTenant
                .Select(group =>
                {
                    string tenantId = group.Key;

                    // Ayni kiraciya ait birden fazla abonelik olabilir: aktif urun adlari ve
                    // en yakin yenileme tarihi kiraci duzeyinde ozetlenir.
                    string tenantTitle = group.First().TenantTitle;
                    // A tenant with only inactive subscriptions still gets a row, showing zero
                    // active subscriptions, "-" for products and no renewal date.
                    List<SubscriptionRow> active = group.Where(s => s.Status == "Active").ToList();
                    // Indexing a lookup with a missing key yields an empty sequence, so a tenant
                    // with no overdue payments gets a count of zero.
                    List<PaymentRow> overduePayments = overduePaymentsByTenant[tenantId].ToList();

                    // En yakin yenileme yalnizca aktif ve RenewalDate'i olan aboneliklerden
                    // hesaplanir.
                    List<DateTimeOffset> activeRenewalDates = active
                        .Where(s => s.RenewalDate.HasValue)
                        .Select(s => s.RenewalDate!.Value)
                        .ToList();

                    return new BillingSummaryRow
                    {
                        TenantId = tenantId,
                        TenantTitle = tenantTitle,
                        ActiveSubscriptionCount = active.Count,
                        ProductNamesDisplay = active.Count > 0
                            ? string.Join(", ", active.Select(s => s.ProductName).Distinct())
                            : "-",
                        ActiveProductIds = active.Select(s => s.ProductId).Distinct().ToList(),
                        NearestRenewalDate = activeRenewalDates.Count > 0 ? activeRenewalDates.Min() : null,
                        OverduePaymentCount = overduePayments.Count,
                        OverdueAmountDisplay = FormatOverdueAmount(overduePayments)
                    };
                })
                .OrderBy(r => r.TenantTitle, StringComparer.OrdinalIgnoreCase)
                .ToList();

            // Urun combosu ayni API yanitindan turetilir: "Tum urunler" + aktif
            // aboneliklerdeki urunler, alfabetik duzende.
            this.isBulkUpdating = true;

            // Onceki secim yeni secenek listesinde hala varsa korunur; aksi halde
            // "Tum urunler"e dusulur.
            string? previousProductId = this.SelectedProduct.Id;

            this.allRows.Clear();
            this.allRows.AddRange(rows);

            this.ProductOptions.Clear();
            this.ProductOptions.Add(NamedFilterOption.All);

            // Distinct works on the (id, name) pair, so one product id with two different names
            // appears twice in the combo.
            foreach ((string productId, string productName) in subscriptions
                         .Where(s => s.Status == "Active")
                         .Select(s => (s.ProductId, s.ProductName))
                         .Distinct()
                         .OrderBy(p => p.ProductName, StringComparer.OrdinalIgnoreCase)
                         .ToList())
            {
                this.ProductOptions.Add(NamedFilterOption.For(productId, productName));
            }

            // The backing field is set directly and the change raised by hand so the setter's
            // ApplyFilter does not run against a half-built state; it runs once below instead.
            this.selectedProduct = this.ProductOptions.FirstOrDefault(o => o.Id == previousProductId)
                                   ?? NamedFilterOption.All;
            this.OnPropertyChanged(nameof(this.SelectedProduct));

            // If anything above throws, this flag stays true and later selection changes stop
            // refiltering until the next successful refresh.
            this.isBulkUpdating = false;

            // Tum kiraci listesi hazir; secili urune gore filtrelenir.
            this.ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            this.StatusMessage = ex.Message;
        }
    }

    // Tum kiracilar uzerinde urun-id'sine gore eleme: Id null = "Tum urunler".
    private void ApplyFilter()
    {
        IEnumerable<BillingSummaryRow> filtered = this.allRows;
        if (this.SelectedProduct.Id is string productId)
        {
            // ActiveProductIds holds only active products, so a tenant whose subscription to the
            // selected product is inactive is filtered out.
            filtered = filtered.Where(r => r.ActiveProductIds.Contains(productId));
        }

        this.Rows.Clear();
        foreach (BillingSummaryRow row in filtered)
        {
            this.Rows.Add(row);
        }

        this.HasItems = this.Rows.Count > 0;
        // An empty grid separates two cases: data exists but the filter hides it, or no
        // subscriptions were loaded at all.
        this.StatusMessage = this.Rows.Count > 0
            ? $"{this.Rows.Count} kiracı."
            : this.allRows.Count > 0
                ? "Filtreyle eşleşen kiracı yok."
                : "Henüz abonelik verisi yok.";
    }

    private static string FormatOverdueAmount(IReadOnlyList<PaymentRow> overduePayments)
    {
        if (overduePayments.Count == 0)
        {
            return "-";
        }

        // Amounts are summed per currency and never added across currencies; for example 10 and
        // 5.5 in EUR plus 20 in USD gives "15.50 EUR + 20.00 USD". N2 follows the current culture,
        // and the parts are sorted by their formatted text.
        IOrderedEnumerable<string> amounts = overduePayments
            .GroupBy(p => p.Currency)
            .Select(g => $"{g.Sum(p => p.Amount):N2} {g.Key}")
            .OrderBy(text => text, StringComparer.OrdinalIgnoreCase);
        return string.Join(" + ", amounts);
    }
}

/*
 * Runs a subscription list screen. RefreshAsync loads subscriptions and the tenant, product,
 * storage server and currency lookups from their directory services and caches them in fields.
 * ApplyFilter then copies the matching rows from the cached full list into the bound Subscriptions
 * collection. Each action command builds a dialog from its factory, applies the current theme,
 * sets the main window as owner and seeds the dialog's view model from the selected row and the
 * cached options. If the user confirms, it calls the subscription service with the current user id
 * and reloads. Export writes the currently visible rows to a semicolon-separated CSV file.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.Subscriptions;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class SubscriptionsViewModel : ViewModelBase
{
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly ITenantDirectoryService tenantDirectoryService;
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<SubscriptionAddDialog> addDialogFactory;
    private readonly Func<SubscriptionEditDialog> editDialogFactory;
    private readonly Func<SubscriptionDeleteDialog> deleteDialogFactory;
    private readonly Func<SubscriptionRenewDialog> renewDialogFactory;
    private readonly Func<SubscriptionCancelDialog> cancelDialogFactory;
    private readonly Func<SubscriptionPauseDialog> pauseDialogFactory;
    private readonly Func<PaymentsDialog> paymentsDialogFactory;
    private readonly Func<SubscriptionAgreementsDialog> agreementsDialogFactory;
    private readonly Func<SubscriptionActivationKeysGeneratedDialog> activationKeysGeneratedDialogFactory;
    private readonly WindowThemeManager themeManager;
    /// <summary>
    /// Full unfiltered result of the last successful load. Subscriptions only holds the rows that
    /// pass the search filter, and HasItems and the status counts are computed against this list.
    /// </summary>
    private readonly List<SubscriptionRow> allSubscriptions = [];
    /// <summary>
    /// These option lists are rebuilt on each refresh and handed to dialogs by reference, not
    /// copied.
    /// </summary>
    private List<TenantOption> tenantOptions = [];
    private List<ProductOption> productOptions = [];
    private List<StorageServerOption> storageServerOptions = [];
    /// <summary>
    /// Holds every storage server, including inactive ones, so the edit dialog can still show a
    /// subscription's current server after it was deactivated.
    /// </summary>
    private List<StorageServerRow> allStorageServers = [];
    /// <summary>
    /// Maps each tenant id to the suggested storage server id. The value is null when no active
    /// storage server existed at load time.
    /// </summary>
    private Dictionary<Guid, Guid?> suggestedStorageServerByTenantId = [];
    /// <summary>
    /// After a refresh, the first entry is SubscriptionAddViewModel.NoPriceOverrideCurrencyOption
    /// and the active currencies follow.
    /// </summary>
    private List<CurrencyRow> currencyOptions = [];
    private bool hasItems;
    private SubscriptionRow? selectedSubscription;
    private string statusMessage = "Abonelikler henüz yüklenmedi.";
    private string searchText = string.Empty;

    public SubscriptionsViewModel(
        ISubscriptionDirectoryService subscriptionDirectoryService,
        ITenantDirectoryService tenantDirectoryService,
        IProductDirectoryService productDirectoryService,
        IStorageServerDirectoryService storageServerDirectoryService,
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<SubscriptionAddDialog> addDialogFactory,
        Func<SubscriptionEditDialog> editDialogFactory,
        Func<SubscriptionDeleteDialog> deleteDialogFactory,
        Func<SubscriptionRenewDialog> renewDialogFactory,
        Func<SubscriptionCancelDialog> cancelDialogFactory,
        Func<SubscriptionPauseDialog> pauseDialogFactory,
        Func<PaymentsDialog> paymentsDialogFactory,
        Func<SubscriptionAgreementsDialog> agreementsDialogFactory,
        Func<SubscriptionActivationKeysGeneratedDialog> activationKeysGeneratedDialogFactory,
        WindowThemeManager themeManager)
    {
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.tenantDirectoryService = tenantDirectoryService;
        this.productDirectoryService = productDirectoryService;
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.sessionStore = sessionStore;
        this.addDialogFactory = addDialogFactory;
        this.editDialogFactory = editDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.renewDialogFactory = renewDialogFactory;
        this.cancelDialogFactory = cancelDialogFactory;
        this.pauseDialogFactory = pauseDialogFactory;
        this.paymentsDialogFactory = paymentsDialogFactory;
        this.agreementsDialogFactory = agreementsDialogFactory;
        this.activationKeysGeneratedDialogFactory = activationKeysGeneratedDialogFactory;
        this.themeManager = themeManager;

        // Refresh and Add are always enabled. Every other action except Search and Export depends
        // on the selection, so the SelectedSubscription setter must raise CanExecuteChanged on
        // each of them.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedSubscription is not null);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedSubscription is not null);
        // ActivateCommand runs ResumeAsync and is enabled only when Status is exactly "Paused".
        // DeactivateCommand runs PauseAsync and needs exactly "Active". Any other status string
        // disables both.
        ActivateCommand = new AsyncRelayCommand(
            ResumeAsync, () => SelectedSubscription is { Status: "Paused" });
        DeactivateCommand = new AsyncRelayCommand(
            PauseAsync, () => SelectedSubscription is { Status: "Active" });
        // Cancel and Renew are enabled for any selected subscription whose Status is not
        // "Cancelled", so a paused subscription can also be cancelled or renewed.
        CancelCommand = new AsyncRelayCommand(CancelAsync, () => SelectedSubscription is not null && SelectedSubscription.Status != "Cancelled");
        RenewCommand = new AsyncRelayCommand(RenewAsync, () => SelectedSubscription is not null && SelectedSubscription.Status != "Cancelled");
        PaymentsCommand = new AsyncRelayCommand(ShowPaymentsAsync, () => SelectedSubscription is not null);
        AgreementsCommand = new AsyncRelayCommand(ShowAgreementsAsync, () => SelectedSubscription is not null);
        SendActivationKeyCommand = new AsyncRelayCommand(
            SendActivationKeyAsync, () => SelectedSubscription is not null);
        // Search is enabled only for non-blank text. Clearing the box does not re-filter on its
        // own; the full list comes back on the next ApplyFilter call, for example from
        // RefreshAsync.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // Depends on the filtered collection, so a filter that matches nothing disables export.
        // ApplyFilter raises CanExecuteChanged after every rebuild.
        ExportCommand = new RelayCommand(Export, () => Subscriptions.Count > 0);
    }

    public ObservableCollection<SubscriptionRow> Subscriptions { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand CancelCommand { get; }

    public AsyncRelayCommand RenewCommand { get; }

    public AsyncRelayCommand PaymentsCommand { get; }

    public AsyncRelayCommand AgreementsCommand { get; }
    public AsyncRelayCommand SendActivationKeyCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Changing the selection re-evaluates every selection-dependent command. A new command whose
    /// predicate reads SelectedSubscription needs its own RaiseCanExecuteChanged call here.
    /// </summary>
    public SubscriptionRow? SelectedSubscription
    {
        get => selectedSubscription;
        set
        {
            if (SetProperty(ref selectedSubscription, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
                RenewCommand.RaiseCanExecuteChanged();
                PaymentsCommand.RaiseCanExecuteChanged();
                AgreementsCommand.RaiseCanExecuteChanged();
                SendActivationKeyCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Reflects whether any subscription exists at all, not whether the current filter matched
    /// anything.
    /// </summary>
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

    /// <summary>
    /// Fetches the lists one after another. ConfigureAwait(true) returns each continuation to the
    /// UI thread, which the bound properties and the ObservableCollection need. Only
    /// InvalidOperationException is caught and shown. Anything else, such as a FormatException from
    /// Guid.Parse, goes to the command.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Abonelikler yükleniyor...";

        try
        {
            var items = await subscriptionDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);
            var tenants = await tenantDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);
            var products = await productDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);
            var storageServers = await storageServerDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);

            // Guid.Parse throws on a malformed id string. That exception is not caught below, so
            // the whole refresh fails.
            tenantOptions = tenants
                .Select(t => new TenantOption(Guid.Parse(t.TenantId), t.Title))
                .ToList();

            // Only active products are offered. EditAsync looks products up in this list, so a
            // subscription on an inactive product finds none and is edited with both pricing flags
            // false.
            productOptions = products
                .Where(p => p.IsActive)
                .Select(p => new ProductOption(Guid.Parse(p.ProductId), p.Name, p.PricingBasis))
                .ToList();

            storageServerOptions = storageServers
                .Where(s => s.IsActive)
                .Select(s => new StorageServerOption(Guid.Parse(s.StorageServerId), s.Name))
                .ToList();

            // If the currency call below throws, the tenant, product and storage lists have
            // already been replaced, while allSubscriptions and currencyOptions keep their earlier
            // contents.
            allStorageServers = [.. storageServers];

            var activeServersForSuggestion = storageServers.Where(s => s.IsActive).ToList();
            // ToDictionary throws ArgumentException if two tenants parse to the same id.
            suggestedStorageServerByTenantId = tenants.ToDictionary(
                t => Guid.Parse(t.TenantId),
                t => SuggestStorageServerId(t.RegionId, activeServersForSuggestion));

            var currencies = await currencyDirectoryService
                .ListAsync(onlyActive: true, cancellationToken)
                .ConfigureAwait(true);
            currencyOptions = [SubscriptionAddViewModel.NoPriceOverrideCurrencyOption, .. currencies];

            // The list is replaced only after every lookup succeeded, so a failed load leaves the
            // previous rows on screen.
            allSubscriptions.Clear();
            allSubscriptions.AddRange(items);
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Picks the active server with the lowest AllocationPercent, preferring servers in the
    /// tenant's region. Example: tenant region R1, servers A(R1, 70), B(R1, 40), C(R2, 10) gives B.
    /// With region R3 or a null region, the search falls back to all servers and gives C. On a tie,
    /// OrderBy is stable, so the earlier server in list order wins.
    /// </summary>
    private static Guid? SuggestStorageServerId(string? tenantRegionId, IReadOnlyList<StorageServerRow> activeServers)
    {
        if (activeServers.Count == 0)
        {
            return null;
        }

        var sameRegion = tenantRegionId is not null
            ? activeServers.Where(s => s.RegionId == tenantRegionId).ToList()
            : [];
        IReadOnlyList<StorageServerRow> candidates = sameRegion.Count > 0 ? sameRegion : activeServers;
        var chosen = candidates.OrderBy(s => s.AllocationPercent).First();
        return Guid.Parse(chosen.StorageServerId);
    }

    /// <summary>
    /// Case-insensitive substring match on tenant title, product name, assigned server name (a null
    /// name never matches) and subscription id. The term is trimmed first, and a blank term keeps
    /// every row.
    /// </summary>
    private void ApplyFilter()
    {
        var term = SearchText?.Trim();
        IEnumerable<SubscriptionRow> filtered = allSubscriptions;

        if (!string.IsNullOrWhiteSpace(term))
        {
            filtered = allSubscriptions.Where(s =>
                s.TenantTitle.Contains(term, StringComparison.OrdinalIgnoreCase)
                || s.ProductName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (s.AssignedStorageServerName?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || s.SubscriptionId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // The selection is restored by id after the collection is rebuilt. If the row was filtered
        // out or disappeared after a reload, the selection becomes null and the selection commands
        // turn off.
        var previouslySelectedId = SelectedSubscription?.SubscriptionId;

        Subscriptions.Clear();
        foreach (var row in filtered)
        {
            Subscriptions.Add(row);
        }

        SelectedSubscription = Subscriptions.FirstOrDefault(s => s.SubscriptionId == previouslySelectedId);

        HasItems = allSubscriptions.Count > 0;
        // Three cases. With no subscriptions at all, it shows the empty message. If every row
        // matches, it shows the total. Otherwise it shows both counts, e.g. 3 of 10 rows matching
        // gives "3 / 10 abonelik (filtrelendi).".
        StatusMessage = allSubscriptions.Count == 0
            ? "Henüz abonelik yok."
            : Subscriptions.Count == allSubscriptions.Count
                ? $"{allSubscriptions.Count} abonelik."
                : $"{Subscriptions.Count} / {allSubscriptions.Count} abonelik (filtrelendi).";

        ExportCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The add dialog receives the cached lookups from the last refresh. Before any successful
    /// refresh they are empty lists.
    /// </summary>
    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = addDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionAddViewModel)dialog.DataContext;
        viewModel.TenantOptions = tenantOptions;
        viewModel.ProductOptions = productOptions;
        viewModel.StorageServerOptions = storageServerOptions;
        viewModel.CurrencyOptions = currencyOptions;
        viewModel.SuggestedStorageServerByTenantId = suggestedStorageServerByTenantId;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Abonelik oluşturma iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik oluşturuluyor...";

            // The null-forgiving operators assume the dialog closes with true only after a tenant
            // and a product were chosen. The call returns a warning text; null or whitespace means
            // there was none.
            var notificationWarning = await subscriptionDirectoryService.CreateAsync(
                    viewModel.SelectedTenant!.TenantId,
                    viewModel.SelectedProduct!.ProductId,
                    viewModel.ToSubscriptionEditRequest(),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            await RefreshAsync(cancellationToken).ConfigureAwait(true);

            // Set after RefreshAsync because the refresh ends in ApplyFilter, which overwrites
            // StatusMessage. Setting it last keeps the creation result and any email warning
            // visible.
            StatusMessage = string.IsNullOrWhiteSpace(notificationWarning)
                ? "Abonelik oluşturuldu."
                : $"Abonelik oluşturuldu, ancak özet e-postası gönderilemedi: {notificationWarning}";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Usually returns the active options list itself. It returns a new list only when the assigned
    /// id parses, is missing from the active options and exists among all servers. In that case the
    /// server is appended with a "(Pasif)" suffix so the dialog can still show it. Example:
    /// assigned server X is inactive, so the result is the active options plus "X (Pasif)".
    /// </summary>
    private List<StorageServerOption> BuildEditStorageServerOptions(string? assignedStorageServerId)
    {
        if (assignedStorageServerId is null || !Guid.TryParse(assignedStorageServerId, out var assignedId))
        {
            return storageServerOptions;
        }

        var alreadyPresent = storageServerOptions.Any(o => o.StorageServerId == assignedId);
        if (alreadyPresent)
        {
            return storageServerOptions;
        }

        // This lookup compares the raw id string with StorageServerRow ids, while the check above
        // compares parsed Guids.
        var inactiveCurrent = allStorageServers.FirstOrDefault(s => s.StorageServerId == assignedStorageServerId);
        if (inactiveCurrent is null)
        {
            return storageServerOptions;
        }

        return
        [
            ..storageServerOptions,
            new StorageServerOption(assignedId, $"{inactiveCurrent.Name} (Pasif)")
        ];
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return;
        }

        // Kept in a local so the later awaits and the refresh, which can change
        // SelectedSubscription, do not affect which row is updated.
        var subscription = SelectedSubscription;
        // Compares Guid.ToString(), which gives lowercase hyphenated form, with the row's
        // ProductId string. A product that is not found yields false for both flags passed to
        // LoadFrom.
        var product = productOptions.FirstOrDefault(p => p.ProductId.ToString() == subscription.ProductId);

        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionEditViewModel)dialog.DataContext;
        viewModel.StorageServerOptions = BuildEditStorageServerOptions(subscription.AssignedStorageServerId);
        viewModel.CurrencyOptions = currencyOptions;
        viewModel.LoadFrom(subscription, product?.IsStorageBased ?? false, product?.IsUserBased ?? false);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik güncelleniyor...";

            // Update and delete take the tenant id and the subscription id, while resume, pause,
            // cancel and renew take only the subscription id.
            await subscriptionDirectoryService.UpdateAsync(
                    Guid.Parse(subscription.TenantId),
                    Guid.Parse(subscription.SubscriptionId),
                    viewModel.ToSubscriptionEditRequest(),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Abonelik güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// The confirmation dialog only shows tenant and product names. The selected row was captured
    /// before the dialog opened, so that row is the one deleted.
    /// </summary>
    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return;
        }

        var subscription = SelectedSubscription;
        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionDeleteViewModel)dialog.DataContext;
        viewModel.TenantTitle = subscription.TenantTitle;
        viewModel.ProductName = subscription.ProductName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik siliniyor...";

            await subscriptionDirectoryService.DeleteAsync(
                    Guid.Parse(subscription.TenantId),
                    Guid.Parse(subscription.SubscriptionId),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Abonelik silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Runs without a confirmation dialog. The command predicate only allows it when the selected
    /// row is paused.
    /// </summary>
    private async Task ResumeAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return;
        }

        var subscription = SelectedSubscription;

        try
        {
            StatusMessage = "Abonelik aktif yapılıyor...";
            await subscriptionDirectoryService.ResumeAsync(
                    Guid.Parse(subscription.SubscriptionId),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Abonelik aktif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// The reason typed in the pause dialog is passed to the service. A cancelled dialog leaves the
    /// subscription untouched.
    /// </summary>
    private async Task PauseAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return;
        }

        var subscription = SelectedSubscription;

        var dialog = pauseDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionPauseViewModel)dialog.DataContext;

        viewModel.SubscriptionLabel = subscription.TenantTitle + " - " + subscription.ProductName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Durdurma işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik duraklatılıyor...";
            await subscriptionDirectoryService.PauseAsync(
                    Guid.Parse(subscription.SubscriptionId),
                    viewModel.Reason,
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Abonelik duraklatıldı - kiracıya bilgilendirme e-postası gönderildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// After the service call succeeds, the refreshed Status normally becomes "Cancelled", which
    /// disables Cancel and Renew through their predicates.
    /// </summary>
    private async Task CancelAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return;
        }

        var subscription = SelectedSubscription;

        var dialog = cancelDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionCancelViewModel)dialog.DataContext;

        viewModel.TenantTitle = subscription.TenantTitle;
        viewModel.ProductName = subscription.ProductName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İptal işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik iptal ediliyor...";
            await subscriptionDirectoryService.CancelAsync(
                    Guid.Parse(subscription.SubscriptionId),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Abonelik iptal edildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task RenewAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return;
        }

        var subscription = SelectedSubscription;

        var dialog = renewDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionRenewViewModel)dialog.DataContext;

        viewModel.TenantTitle = subscription.TenantTitle;
        viewModel.ProductName = subscription.ProductName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Yenileme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik yenileniyor...";
            // The new end date comes from the renew dialog's view model and is read only after the
            // user confirmed.
            await subscriptionDirectoryService.RenewAsync(
                    Guid.Parse(subscription.SubscriptionId),
                    viewModel.ToNewEndDateOffset(),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Abonelik yenilendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Synchronous work wrapped in a completed Task so it fits AsyncRelayCommand. ShowDialog blocks
    /// until closed, its result is ignored, and no refresh follows.
    /// </summary>
    private Task ShowPaymentsAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return Task.CompletedTask;
        }

        var subscription = SelectedSubscription;

        var dialog = paymentsDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (PaymentsViewModel)dialog.DataContext;
        viewModel.SubscriptionId = Guid.Parse(subscription.SubscriptionId);
        viewModel.TenantTitle = subscription.TenantTitle;
        viewModel.ProductName = subscription.ProductName;
        dialog.ShowDialog();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The agreements dialog is keyed by the subscription's product id, not the subscription id.
    /// </summary>
    private Task ShowAgreementsAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return Task.CompletedTask;
        }

        var subscription = SelectedSubscription;

        var dialog = agreementsDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionAgreementsViewModel)dialog.DataContext;
        viewModel.ProductId = Guid.Parse(subscription.ProductId);
        viewModel.ProductName = subscription.ProductName;
        dialog.ShowDialog();
        return Task.CompletedTask;
    }
    /// <summary>
    /// The dialog receives the current user id so it can record who triggered the action. The
    /// status message is set however the dialog was closed.
    /// </summary>
    private Task SendActivationKeyAsync(CancellationToken cancellationToken)
    {
        if (SelectedSubscription is null)
        {
            return Task.CompletedTask;
        }

        var subscription = SelectedSubscription;

        var dialog = activationKeysGeneratedDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = global::System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionActivationKeysGeneratedViewModel)dialog.DataContext;
        viewModel.SubscriptionId = Guid.Parse(subscription.SubscriptionId);
        viewModel.ChangedByPlatformUserId = CurrentPlatformUserId();
        viewModel.TenantTitle = subscription.TenantTitle;
        viewModel.ProductName = subscription.ProductName;
        dialog.ShowDialog();

        StatusMessage = "Aktivasyon anahtarları penceresi kapatıldı.";
        return Task.CompletedTask;
    }

    /// <summary>
    /// Exports only the rows currently in Subscriptions, so an active filter limits the file. The
    /// default file name uses the local date.
    /// </summary>
    private void Export()
    {
        if (Subscriptions.Count == 0)
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Abonelikleri Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"abonelikler-{DateTimeOffset.Now:yyyy-MM-dd}.csv"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // append: false overwrites an existing file, and Encoding.UTF8 writes a byte order
            // mark. The using declaration disposes the writer at the end of the try block, so an
            // IOException raised while flushing is still caught below.
            using var writer = new StreamWriter(dialog.FileName, append: false, encoding: Encoding.UTF8);
            writer.WriteLine("Durum;Kiraci;Uygulama;DepolamaKotasi;BaslangicTarihi;BitisTarihi;Fiyat;FaturalamaPeriyodu;DepolamaSunucusu;AbonelikId");

            foreach (var row in Subscriptions)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(row.StatusText),
                    CsvField(row.TenantTitle),
                    CsvField(row.ProductName),
                    CsvField(row.StorageQuotaDisplay),
                    CsvField(row.StartDateDisplay),
                    CsvField(row.EndDateDisplay),
                    CsvField(row.PriceDisplay),
                    CsvField(row.BillingCycleText),
                    CsvField(row.AssignedStorageServerName ?? string.Empty),
                    CsvField(row.SubscriptionId)));
            }

            StatusMessage = $"{Subscriptions.Count} abonelik dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + ex.Message;
        }
    }

    /// <summary>
    /// Quotes a field only when it contains ';', '"' or a line feed, doubling inner quotes.
    /// Example: a"b;c becomes "a""b;c". A carriage return alone does not trigger quoting.
    /// </summary>
    private static string CsvField(string value)
        => value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// Returns Guid.Empty when there is no current session, and that value is passed to every
    /// service call and to the activation key dialog.
    /// </summary>
    private Guid CurrentPlatformUserId()
        => sessionStore.Current?.UserId ?? Guid.Empty;
}

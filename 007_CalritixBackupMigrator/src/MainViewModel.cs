/*
 * Drives a desktop tool that moves legacy database backup files from a source object-storage
 * bucket into a tenant's subscription storage. It uploads catalog records for the moved files and,
 * when possible, a backup configuration. Directory data is loaded into per-tenant lookups of
 * storage subscriptions and machines. Choosing a tenant fills the subscription and machine options
 * and resolves the destination connection. A migration plan (legacyDetails) comes either from a
 * legacy history database file or from a raw bucket scan, trimmed by the lookback window.
 * StartMigrationAsync then copies the files, uploads the catalog and builds the configuration.
 * IsBusy gates every command, and the suppress flag lets directory reloads reselect a tenant
 * without wiping the loaded plan.
 */
using System.Collections.ObjectModel;
using System.IO;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Migrator.Migration;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Migrator;

/// <summary>
/// Holds the whole migration session's state. Every await uses ConfigureAwait(true), and copy
/// progress is marshalled through the dispatcher, so all members below are read and written on the
/// UI thread.
/// </summary>
public sealed class MainViewModel : ViewModelBase
{
    private readonly ITenantDirectoryService tenantDirectoryService;
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly ITenantMachineDirectoryService tenantMachineDirectoryService;
    private readonly IProvisioningSettingsReader provisioningSettingsReader;
    /// <summary>
    /// The single service used for the server-side-copy check, object copying, catalog upload and
    /// configuration upload; it is also passed to the raw bucket scanner.
    /// </summary>
    private readonly LegacyBackupMigrationService migrationService;

    public ObservableCollection<TenantRow> Tenants { get; } = new();
    public ObservableCollection<SubscriptionRow> SubscriptionOptions { get; } = new();
    public ObservableCollection<TenantMachineRow> MachineOptions { get; } = new();
    /// <summary>
    /// Gets one line per object reported by the copy progress callback; it is cleared at the start
    /// of each migration run.
    /// </summary>
    public ObservableCollection<string> CopyLogEntries { get; } = new();

    /// <summary>
    /// Built on every directory reload from subscriptions that have no UserLimit, with tenant ids
    /// compared case-insensitively. A tenant without an entry here is left out of Tenants.
    /// </summary>
    private readonly Dictionary<string, List<SubscriptionRow>> storageSubscriptionsByTenantId = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Rebuilt on every directory reload and read when a tenant is selected to fill MachineOptions.
    /// </summary>
    private readonly Dictionary<string, List<TenantMachineRow>> machinesByTenantId = new(StringComparer.OrdinalIgnoreCase);

    private string? backupHistoryDbPath;
    /// <summary>
    /// With the default of 7, the plan keeps records from the 7 most recent distinct days that have
    /// data. Zero or a negative value turns the window off.
    /// </summary>
    private int maxLookbackDays = 7;
    private string statusMessage = "Hazir.";
    private string previewSummary = string.Empty;
    private TenantRow? selectedTenant;
    private string selectedTenantIdentifiers = string.Empty;
    private string migrationPlanSummary = string.Empty;
    private bool isBusy;
    private bool isMigrationProgressVisible;
    private int migrationProgressValue;
    /// <summary>
    /// Starts at 1, and later writes use Math.Max(…, 1), so the progress bar always has a range
    /// greater than zero, even when there are no items.
    /// </summary>
    private int migrationProgressMaximum = 1;
    private string migrationResultSummary = string.Empty;
    /// <summary>
    /// Non-null only after ResolveDestinationForSubscriptionAsync finds the assigned storage
    /// server. Tenant and subscription changes clear it, and while it is null CanStartMigration
    /// returns false.
    /// </summary>
    private MigrationTargetConnection? destinationConnection;
    private string destinationInfo = string.Empty;
    private string serverRelationInfo = string.Empty;
    private string catalogMatchInfo = string.Empty;
    /// <summary>
    /// Set by ApplyCatalogMatch. After copying, BuildAndUploadConfigurationCoreAsync needs it; when
    /// it is null, no configuration is built.
    /// </summary>
    private LegacyCustomerCatalogEntry? matchedCatalogEntry;
    private SubscriptionRow? selectedSubscription;
    private TenantMachineRow? selectedMachine;
    /// <summary>
    /// True only inside the two try/finally blocks of ReloadDirectoryDataAsync, around clearing
    /// Tenants and reselecting the previous tenant.
    /// </summary>
    private bool suppressTenantResetOnReselect;
    private string sourceEndpoint = string.Empty;
    private string sourceAccessKey = string.Empty;
    private string sourceSecretKey = string.Empty;
    private string sourceBucket = string.Empty;
    private bool sourceUseSsl = true;
    private string sourceConnectionStatus = string.Empty;
    /// <summary>
    /// The current migration plan, replaced by a preview or a bucket scan. It is emptied when the
    /// path or tenant changes or a load fails, and an empty plan disables StartMigrationCommand.
    /// </summary>
    private IReadOnlyList<LegacyBackupDetail> legacyDetails = Array.Empty<LegacyBackupDetail>();

    public MainViewModel(
        ITenantDirectoryService tenantDirectoryService,
        ISubscriptionDirectoryService subscriptionDirectoryService,
        IStorageServerDirectoryService storageServerDirectoryService,
        ITenantMachineDirectoryService tenantMachineDirectoryService,
        IProvisioningSettingsReader provisioningSettingsReader,
        LegacyBackupMigrationService migrationService)
    {
        this.tenantDirectoryService = tenantDirectoryService;
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.tenantMachineDirectoryService = tenantMachineDirectoryService;
        this.provisioningSettingsReader = provisioningSettingsReader;
        this.migrationService = migrationService;
        // Browsing for a history file is blocked while any load, scan or migration sets IsBusy.
        this.BrowseCommand = new RelayCommand(this.Browse, () => !this.IsBusy);
        // Setters that change inputs to these predicates call RaiseCanExecuteChanged on the
        // affected commands, so button state follows source fields, selections and the plan.
        this.StartMigrationCommand = new AsyncRelayCommand(_ => this.StartMigrationAsync(), this.CanStartMigration);
        this.ScanRawBucketCommand = new AsyncRelayCommand(_ => this.ScanRawBucketAsync(), this.CanScanRawBucket);
        this.RefreshTenantsCommand = new AsyncRelayCommand(_ => this.RefreshTenantsAsync(), () => !this.IsBusy);
        this.RefreshSubscriptionsCommand = new AsyncRelayCommand(_ => this.RefreshSubscriptionsAsync(), () => !this.IsBusy && this.SelectedTenant is not null);
        this.RefreshMachinesCommand = new AsyncRelayCommand(_ => this.RefreshMachinesAsync(), () => !this.IsBusy && this.SelectedTenant is not null);
        // Runs before the tenant load so the source connection fields are already filled. Their
        // setters refresh both the scan and migration commands.
        this.PrefillSourceConnectionFromProvisioning();
        // The task is discarded, so the constructor returns at once. ReloadDirectoryDataAsync
        // catches its own exceptions and reports them in StatusMessage, and IsBusy keeps commands
        // disabled until it ends.
        _ = this.LoadTenantsAsync();
    }

    public string? BackupHistoryDbPath
    {
        get => this.backupHistoryDbPath;
        set
        {
            // When SetProperty reports no change, the method returns here, so setting the same
            // path again leaves the plan untouched.
            if (!this.SetProperty(ref this.backupHistoryDbPath, value))
            {
                return;
            }

            // A new path invalidates any plan, including one from a raw bucket scan, before the
            // new preview loads.
            this.legacyDetails = Array.Empty<LegacyBackupDetail>();
            this.MigrationPlanSummary = string.Empty;
            this.MigrationResultSummary = string.Empty;
            this.StartMigrationCommand.RaiseCanExecuteChanged();

            // An empty or whitespace path clears the preview without touching the file system. The
            // SelectedTenant setter relies on this by assigning null.
            if (string.IsNullOrWhiteSpace(value))
            {
                this.PreviewSummary = string.Empty;
                return;
            }

            // The preview task is discarded, so the setter returns before the file is read.
            // PreviewAsync itself sets IsBusy and reports errors.
            _ = this.PreviewAsync(value);
        }
    }

    public int MaxLookbackDays
    {
        get => this.maxLookbackDays;
        set
        {
            if (!this.SetProperty(ref this.maxLookbackDays, value))
            {
                return;
            }

            // Only a history-file plan is rebuilt with the new window. A plan from a raw bucket
            // scan keeps its old window until the bucket is scanned again.
            if (!string.IsNullOrWhiteSpace(this.BackupHistoryDbPath))
            {
                _ = this.PreviewAsync(this.BackupHistoryDbPath);
            }
        }
    }

    public string SourceEndpoint
    {
        get => this.sourceEndpoint;
        set
        {
            if (!this.SetProperty(ref this.sourceEndpoint, value))
            {
                return;
            }

            // These four source fields feed both CanStartMigration and CanScanRawBucket, so both
            // commands are refreshed. ServerRelationInfo is not recomputed here; it changes only
            // after a destination resolves.
            this.StartMigrationCommand.RaiseCanExecuteChanged();
            this.ScanRawBucketCommand.RaiseCanExecuteChanged();
        }
    }

    public string SourceAccessKey
    {
        get => this.sourceAccessKey;
        set
        {
            if (!this.SetProperty(ref this.sourceAccessKey, value))
            {
                return;
            }

            this.StartMigrationCommand.RaiseCanExecuteChanged();
            this.ScanRawBucketCommand.RaiseCanExecuteChanged();
        }
    }

    public string SourceSecretKey
    {
        get => this.sourceSecretKey;
        set
        {
            if (!this.SetProperty(ref this.sourceSecretKey, value))
            {
                return;
            }

            this.StartMigrationCommand.RaiseCanExecuteChanged();
            this.ScanRawBucketCommand.RaiseCanExecuteChanged();
        }
    }

    public string SourceBucket
    {
        get => this.sourceBucket;
        set
        {
            if (!this.SetProperty(ref this.sourceBucket, value))
            {
                return;
            }

            this.StartMigrationCommand.RaiseCanExecuteChanged();
            this.ScanRawBucketCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Neither command predicate reads SSL, so no command refresh is needed here.
    /// </summary>
    public bool SourceUseSsl
    {
        get => this.sourceUseSsl;
        set => this.SetProperty(ref this.sourceUseSsl, value);
    }

    public string SourceConnectionStatus
    {
        get => this.sourceConnectionStatus;
        private set => this.SetProperty(ref this.sourceConnectionStatus, value);
    }

    public TenantRow? SelectedTenant
    {
        get => this.selectedTenant;
        set
        {
            // While a refresh empties the list, WPF writes null back here; the refresh reselects
            // the tenant itself, so that write is ignored and the preview kept.
            if (value is null && this.suppressTenantResetOnReselect)
            {
                return;
            }

            // The old id is read before SetProperty overwrites the field, so the reload case can
            // compare the old and new tenant.
            var previousTenantId = this.selectedTenant?.TenantId;
            if (!this.SetProperty(ref this.selectedTenant, value))
            {
                return;
            }

            // A user change always resets. During a reload the reset runs only when the id differs
            // (case-insensitively). For example, a refresh that reselects the same tenant id keeps
            // the plan and preview.
            if (!this.suppressTenantResetOnReselect || previousTenantId is null
                || !string.Equals(previousTenantId, value?.TenantId, StringComparison.OrdinalIgnoreCase))
            {
                // A plan from a raw bucket scan has no history path to clear, so it is dropped here.
                this.legacyDetails = Array.Empty<LegacyBackupDetail>();
                this.MigrationPlanSummary = string.Empty;
                this.StartMigrationCommand.RaiseCanExecuteChanged();
                // Clearing the path goes through its setter, which also empties
                // MigrationResultSummary and refreshes the migration command.
                this.BackupHistoryDbPath = null;
                this.PreviewSummary = string.Empty;
                this.StatusMessage = "Hazir.";
            }

            // This runs on every tenant change, including a reload reselect, so identifiers,
            // catalog match, subscriptions and machines are always rebuilt from the latest
            // lookups.
            this.SelectedTenantIdentifiers = this.BuildIdentifiersDisplay(value);
            this.DestinationInfo = string.Empty;
            this.ServerRelationInfo = string.Empty;
            // The old destination is dropped before resolving, so CanStartMigration cannot pass on
            // a previous tenant's storage while the new one is looked up.
            this.destinationConnection = null;
            // The catalog match overwrites SourceBucket, so a manually typed bucket is replaced on
            // every tenant change.
            this.ApplyCatalogMatch(value);
            // The task is discarded. ResolveDestinationAsync clears the subscription and machine
            // selections, which ReloadDirectoryDataAsync then restores by id where it can.
            _ = this.ResolveDestinationAsync(value);
            this.RefreshSubscriptionsCommand.RaiseCanExecuteChanged();
            this.RefreshMachinesCommand.RaiseCanExecuteChanged();
        }
    }

    private void ApplyCatalogMatch(TenantRow? tenant)
    {
        // The lookup is keyed on the tenant's Title; a null tenant passes a null title.
        if (LegacyCustomerCatalog.TryGetByTenantTitle(tenant?.Title, out var entry))
        {
            this.matchedCatalogEntry = entry;
            // Assigning through the property refreshes both the scan and migration commands for
            // the new bucket.
            this.SourceBucket = entry.BucketName;
            this.CatalogMatchInfo = $"Musteri listesinde eslesme bulundu: {entry.BucketName}   |   {(entry.BackupKind == LegacyBackupKind.CloudAndLocal ? "Bulut + Lokal" : "Sadece Bulut")}   |   {entry.ScheduleText}";
            return;
        }

        // Without a match the bucket is emptied and must be typed by hand. The later configuration
        // step is skipped because matchedCatalogEntry stays null.
        this.matchedCatalogEntry = null;
        this.SourceBucket = string.Empty;
        this.CatalogMatchInfo = tenant is null
            ? string.Empty
            : "Bu kiraci icin musteri listesinde bir eslesme bulunamadi - SourceBucket'i elle girin, veya 'Listeyi Duzenle...' ile bu kiraciyi listeye ekleyin. Eslesme olmadan 'Yedekleme Ayarini Olustur ve Yukle' bu kiraci icin KULLANILAMAZ.";
    }

    /// <summary>
    /// Reruns the lookup for the current tenant, resetting SourceBucket and CatalogMatchInfo to the
    /// catalog's current answer.
    /// </summary>
    public void RefreshCatalogMatch() => this.ApplyCatalogMatch(this.SelectedTenant);

    public string StatusMessage { get => this.statusMessage; private set => this.SetProperty(ref this.statusMessage, value); }

    public string PreviewSummary { get => this.previewSummary; private set => this.SetProperty(ref this.previewSummary, value); }

    public string SelectedTenantIdentifiers { get => this.selectedTenantIdentifiers; private set => this.SetProperty(ref this.selectedTenantIdentifiers, value); }

    public string MigrationPlanSummary { get => this.migrationPlanSummary; private set => this.SetProperty(ref this.migrationPlanSummary, value); }

    public string MigrationResultSummary { get => this.migrationResultSummary; private set => this.SetProperty(ref this.migrationResultSummary, value); }

    public string DestinationInfo { get => this.destinationInfo; private set => this.SetProperty(ref this.destinationInfo, value); }

    public string ServerRelationInfo { get => this.serverRelationInfo; private set => this.SetProperty(ref this.serverRelationInfo, value); }

    public string CatalogMatchInfo { get => this.catalogMatchInfo; private set => this.SetProperty(ref this.catalogMatchInfo, value); }

    /// <summary>
    /// Abonelik (<see cref="SubscriptionRow"/>) secildiginde (<see cref="SubscriptionOptions"/>) o
    /// aboneligin<c>AssignedStorageServerId</c>'sinden hedef depolamanin
    /// GERCEK endpoint/bucket/credential'lari cozumlenir, <see cref="ResolveDestinationForSubscriptionAsync"/>.
    /// Tek abonelikli kiracilarda <see cref="TenantRow"/> secilince bu otomatik olarak
    /// tetikleniyor (<see cref="ResolveDestinationAsync"/>), coklu abonelikli kiracilarda ise kullanici
    /// bunu biliyacak bir sekilde buradan secmesi gerekiyor - sessizce rastgele ilk aboneligi sec
    /// KULLANILMIYOR, cunku tasima tum bir subscription-prefix icine yaziliyor.
    /// </summary>
    public SubscriptionRow? SelectedSubscription
    {
        get => this.selectedSubscription;
        set
        {
            if (!this.SetProperty(ref this.selectedSubscription, value))
            {
                return;
            }

            // The destination is cleared at once, so the migration command stays disabled until
            // the new subscription's server is resolved.
            this.destinationConnection = null;

            if (value is null)
            {
                // Clearing the selection shows a prompt only when there is a real choice. With
                // zero or one option the text is simply emptied.
                this.DestinationInfo = this.SubscriptionOptions.Count > 1
                    ? $"Bu kiracinin {this.SubscriptionOptions.Count} depolama bazli aboneligi var - devam etmeden once yukaridaki 'Abonelik' alanindan birini secin."
                    : string.Empty;
                this.ServerRelationInfo = string.Empty;
                this.StartMigrationCommand.RaiseCanExecuteChanged();
                return;
            }

            // The discarded task checks after its await that this subscription is still selected,
            // so a quick later choice wins.
            _ = this.ResolveDestinationForSubscriptionAsync(value);
        }
    }

    public TenantMachineRow? SelectedMachine
    {
        get => this.selectedMachine;
        set
        {
            if (!this.SetProperty(ref this.selectedMachine, value))
            {
                return;
            }

            // CanStartMigration does not read the machine. The machine only decides the object key
            // layout and whether a backup configuration is built.
            this.StartMigrationCommand.RaiseCanExecuteChanged();
        }
    }

    public bool IsMigrationProgressVisible
    {
        get => this.isMigrationProgressVisible;
        private set => this.SetProperty(ref this.isMigrationProgressVisible, value);
    }

    public int MigrationProgressValue
    {
        get => this.migrationProgressValue;
        private set => this.SetProperty(ref this.migrationProgressValue, value);
    }

    public int MigrationProgressMaximum
    {
        get => this.migrationProgressMaximum;
        private set => this.SetProperty(ref this.migrationProgressMaximum, value);
    }

    public bool IsBusy
    {
        get => this.isBusy;
        private set
        {
            // All six command predicates include !IsBusy, so each change of this flag refreshes
            // every command.
            if (this.SetProperty(ref this.isBusy, value))
            {
                this.BrowseCommand.RaiseCanExecuteChanged();
                this.StartMigrationCommand.RaiseCanExecuteChanged();
                this.RefreshTenantsCommand.RaiseCanExecuteChanged();
                this.RefreshSubscriptionsCommand.RaiseCanExecuteChanged();
                this.RefreshMachinesCommand.RaiseCanExecuteChanged();
                this.ScanRawBucketCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public RelayCommand BrowseCommand { get; }

    public AsyncRelayCommand StartMigrationCommand { get; }

    public AsyncRelayCommand ScanRawBucketCommand { get; }

    public AsyncRelayCommand RefreshTenantsCommand { get; }

    public AsyncRelayCommand RefreshSubscriptionsCommand { get; }

    public AsyncRelayCommand RefreshMachinesCommand { get; }

    /// <summary>
    /// The four loaders share one routine; the label only changes the status text. Each call
    /// reloads tenants, subscriptions and machines together.
    /// </summary>
    private Task LoadTenantsAsync() => this.ReloadDirectoryDataAsync("Kiracilar yukleniyor...", "Kiraci listesi", isInitialLoad: true);

    private Task RefreshTenantsAsync() => this.ReloadDirectoryDataAsync("Kiracilar yenileniyor...", "Kiraci listesi", isInitialLoad: false);

    private Task RefreshSubscriptionsAsync() => this.ReloadDirectoryDataAsync("Abonelikler yenileniyor...", "Abonelik listesi", isInitialLoad: false);

    private Task RefreshMachinesAsync() => this.ReloadDirectoryDataAsync("Makineler yenileniyor...", "Makine listesi", isInitialLoad: false);

    private async Task ReloadDirectoryDataAsync(string busyStatusMessage, string refreshedLabel, bool isInitialLoad)
    {
        // Selections are captured before Tenants is cleared, because clearing the bound list drops
        // the current selections.
        var previousTenantId = this.SelectedTenant?.TenantId;
        var previousSubscriptionId = this.SelectedSubscription?.SubscriptionId;
        var previousMachineId = this.SelectedMachine?.MachineId;

        try
        {
            this.IsBusy = true;
            this.StatusMessage = busyStatusMessage;

            // The three directory calls start before any await, so they run concurrently. WhenAll
            // rethrows the first failure, and the old lookups and Tenants are then left as they
            // were.
            var tenantsTask = this.tenantDirectoryService.ListAsync();
            var subscriptionsTask = this.subscriptionDirectoryService.ListAsync();
            var machinesTask = this.tenantMachineDirectoryService.ListAsync();

            await Task.WhenAll(tenantsTask, subscriptionsTask, machinesTask).ConfigureAwait(true);

            // Reading Result does not block here because WhenAll has already completed all three
            // tasks.
            var allTenants = tenantsTask.Result;
            var allSubscriptions = subscriptionsTask.Result;
            var allMachines = machinesTask.Result;

            this.storageSubscriptionsByTenantId.Clear();
            this.machinesByTenantId.Clear();

            foreach (var machine in allMachines)
            {
                if (!this.machinesByTenantId.TryGetValue(machine.TenantId, out var machines))
                {
                    machines = new List<TenantMachineRow>();
                    this.machinesByTenantId[machine.TenantId] = machines;
                }

                machines.Add(machine);
            }

            // Only subscriptions without a UserLimit count as storage-based. A tenant whose
            // subscriptions all have a UserLimit gets no entry and is filtered out of Tenants
            // below.
            foreach (var subscription in allSubscriptions.Where(s => !s.UserLimit.HasValue))
            {
                if (!this.storageSubscriptionsByTenantId.TryGetValue(subscription.TenantId, out var subscriptions))
                {
                    subscriptions = new List<SubscriptionRow>();
                    this.storageSubscriptionsByTenantId[subscription.TenantId] = subscriptions;
                }

                subscriptions.Add(subscription);
            }

            // Clearing a bound list makes the UI write null into SelectedTenant; the flag makes
            // that setter ignore it.
            this.suppressTenantResetOnReselect = true;
            try
            {
                this.Tenants.Clear();
            }
            finally
            {
                this.suppressTenantResetOnReselect = false;
            }

            // Tenants are sorted by title with the current culture, ignoring case.
            foreach (var tenant in allTenants
                .Where(t => this.storageSubscriptionsByTenantId.ContainsKey(t.TenantId))
                .OrderBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase))
            {
                this.Tenants.Add(tenant);
            }

            // The first load has no selection to restore. It reports shown versus total counts,
            // for example 12 tenants with storage subscriptions out of 40.
            if (isInitialLoad)
            {
                this.StatusMessage = $"{this.Tenants.Count} kiraci yuklendi (depolama bazli aboneligi olanlar, toplam {allTenants.Count} kiracidan).";
                return;
            }

            // The previous tenant is looked up by id, case-insensitively, among the freshly loaded
            // rows.
            var stillExistingTenant = previousTenantId is not null
                ? this.Tenants.FirstOrDefault(t => string.Equals(t.TenantId, previousTenantId, StringComparison.OrdinalIgnoreCase))
                : null;

            if (stillExistingTenant is not null)
            {
                // Set around this assignment (as around the Clear above) so the SelectedTenant
                // setter sees a refresh reselect and keeps the loaded preview; the finally resets it
                // even if the setter throws.
                this.suppressTenantResetOnReselect = true;
                try
                {
                    // Reselecting rebuilds SubscriptionOptions and MachineOptions from the new
                    // lookups and clears both selections, which the steps below restore.
                    this.SelectedTenant = stillExistingTenant;
                }
                finally
                {
                    this.suppressTenantResetOnReselect = false;
                }

                // A previous subscription is restored only if its id is still offered; otherwise
                // the tenant's own single-option auto-selection, or none, stands.
                if (previousSubscriptionId is not null)
                {
                    var stillExistingSubscription = this.SubscriptionOptions.FirstOrDefault(
                        s => string.Equals(s.SubscriptionId, previousSubscriptionId, StringComparison.OrdinalIgnoreCase));
                    if (stillExistingSubscription is not null)
                    {
                        // Restoring through the setter resolves the destination again against the
                        // current storage server list.
                        this.SelectedSubscription = stillExistingSubscription;
                    }
                }

                if (previousMachineId is not null)
                {
                    var stillExistingMachine = this.MachineOptions.FirstOrDefault(
                        m => string.Equals(m.MachineId, previousMachineId, StringComparison.OrdinalIgnoreCase));
                    if (stillExistingMachine is not null)
                    {
                        // A machine is restored only when its id still appears among the tenant's
                        // machines.
                        this.SelectedMachine = stillExistingMachine;
                    }
                }

                this.StatusMessage = $"{refreshedLabel} yenilendi ({this.Tenants.Count} kiraci).";
            }
            else if (previousTenantId is not null)
            {
                // With the suppress flag off, setting null runs the full reset: plan, preview,
                // destination and options are cleared.
                this.SelectedTenant = null;
                this.StatusMessage = $"{refreshedLabel} yenilendi ({this.Tenants.Count} kiraci) - onceki secili kiraci artik listede yok, secim temizlendi.";
            }
            else
            {
                this.StatusMessage = $"{refreshedLabel} yenilendi ({this.Tenants.Count} kiraci).";
            }
        }
        catch (Exception exception)
        {
            // The failure text depends on whether this was the first load or a refresh.
            this.StatusMessage = isInitialLoad
                ? $"Kiracilar yuklenemedi: {exception.Message}"
                : $"{refreshedLabel} yenilenemedi: {exception.Message}";
        }
        finally
        {
            // The flag is cleared even after a failure, which re-enables every command.
            this.IsBusy = false;
        }
    }

    /// <summary>
    /// Produces one line with the tenant id plus one line per storage subscription. A tenant with
    /// two such subscriptions shows three lines.
    /// </summary>
    private string BuildIdentifiersDisplay(TenantRow? tenant)
    {
        if (tenant is null)
        {
            return string.Empty;
        }

        var lines = new List<string>
        {
            $"TenantId: {tenant.TenantId}",
        };

        if (this.storageSubscriptionsByTenantId.TryGetValue(tenant.TenantId, out var subscriptions))
        {
            foreach (var subscription in subscriptions)
            {
                lines.Add($"SubscriptionId: {subscription.SubscriptionId}  ({subscription.ProductName}, {subscription.StatusText})");
            }
        }

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Contains no await, so it runs to the end before its caller continues. It first resets the
    /// subscription, destination and machine state.
    /// </summary>
    private async Task ResolveDestinationAsync(TenantRow? tenant)
    {
        this.SubscriptionOptions.Clear();
        // The fields are written directly, with a manual change notification, so the subscription
        // setter's resolve and prompt logic does not run during the reset.
        this.selectedSubscription = null;
        this.OnPropertyChanged(nameof(this.SelectedSubscription));
        this.destinationConnection = null;

        this.MachineOptions.Clear();
        this.selectedMachine = null;
        this.OnPropertyChanged(nameof(this.SelectedMachine));

        if (tenant is null)
        {
            this.DestinationInfo = string.Empty;
            this.ServerRelationInfo = string.Empty;
            return;
        }

        if (this.machinesByTenantId.TryGetValue(tenant.TenantId, out var machines))
        {
            // Machines are listed by display name, current culture, ignoring case.
            foreach (var machine in machines.OrderBy(m => m.DisplayName, StringComparer.CurrentCultureIgnoreCase))
            {
                this.MachineOptions.Add(machine);
            }
        }

        // A tenant with no storage subscription keeps a null destination, which keeps migration
        // disabled.
        if (!this.storageSubscriptionsByTenantId.TryGetValue(tenant.TenantId, out var subscriptions) || subscriptions.Count == 0)
        {
            this.DestinationInfo = "Bu kiracinin depolama bazli bir aboneligi yok.";
            this.ServerRelationInfo = string.Empty;
            this.StartMigrationCommand.RaiseCanExecuteChanged();
            return;
        }

        foreach (var subscription in subscriptions)
        {
            this.SubscriptionOptions.Add(subscription);
        }

        // Exactly one subscription is selected automatically through the setter, which starts the
        // destination resolve. With more than one, the user must choose and destination stays
        // null.
        if (subscriptions.Count == 1)
        {
            this.SelectedSubscription = subscriptions[0];
        }
        else
        {
            this.DestinationInfo = $"Bu kiracinin {subscriptions.Count} depolama bazli aboneligi var - devam etmeden once yukaridaki 'Abonelik' alanindan birini secin.";
            this.ServerRelationInfo = string.Empty;
            this.StartMigrationCommand.RaiseCanExecuteChanged();
        }
    }

    private async Task ResolveDestinationForSubscriptionAsync(SubscriptionRow subscription)
    {
        // A subscription not yet assigned to a storage server cannot be a target; destination
        // stays null.
        if (string.IsNullOrWhiteSpace(subscription.AssignedStorageServerId))
        {
            this.DestinationInfo = $"Abonelik ({subscription.ProductName}) henuz bir Depolama Sunucusuna atanmamis - Platform admin ekranindan atama yapilmali.";
            this.ServerRelationInfo = string.Empty;
            this.destinationConnection = null;
            this.StartMigrationCommand.RaiseCanExecuteChanged();
            return;
        }

        try
        {
            this.DestinationInfo = "Hedef depolama sunucusu cozumleniyor...";
            // The server list is fetched again on every resolve and matched on the assigned id,
            // case-insensitively.
            var servers = await this.storageServerDirectoryService.ListAsync().ConfigureAwait(true);
            // If the user chose another subscription while the list loaded, this result is
            // dropped. For example, picking A and then B before A's list returns discards A's
            // result.
            if (!ReferenceEquals(this.selectedSubscription, subscription))
            {
                return;
            }

            var server = servers.FirstOrDefault(s => string.Equals(s.StorageServerId, subscription.AssignedStorageServerId, StringComparison.OrdinalIgnoreCase));

            if (server is null)
            {
                this.DestinationInfo = "Atanmis Depolama Sunucusu bulunamadi (silinmis olabilir).";
                this.destinationConnection = null;
            }
            else
            {
                // The target uses the server's endpoint, derived bucket name, credentials and SSL
                // flag, and only this makes CanStartMigration able to pass.
                this.destinationConnection = new MigrationTargetConnection(server.Endpoint, server.DerivedBucketName, server.AccessKey, server.SecretKey, server.UseSsl);
                this.DestinationInfo = $"{server.Name}   |   Bucket: {server.DerivedBucketName}   |   {server.Endpoint}";
            }
        }
        catch (Exception exception)
        {
            // The same staleness check guards the error path, so a late failure cannot overwrite a
            // newer subscription's state.
            if (!ReferenceEquals(this.selectedSubscription, subscription))
            {
                return;
            }

            this.DestinationInfo = $"Depolama sunuculari yuklenemedi: {exception.Message}";
            this.destinationConnection = null;
        }

        // Reached on success, missing server and error alike, but not after the stale-result
        // returns.
        this.UpdateServerRelationInfo();
        this.StartMigrationCommand.RaiseCanExecuteChanged();
    }

    private void UpdateServerRelationInfo()
    {
        // Both a resolved destination and a source endpoint are needed; otherwise the relation
        // text is emptied.
        if (this.destinationConnection is null || string.IsNullOrWhiteSpace(this.SourceEndpoint))
        {
            this.ServerRelationInfo = string.Empty;
            return;
        }

        var sourceConnection = new MigrationTargetConnection(this.SourceEndpoint, this.SourceBucket, this.SourceAccessKey, this.SourceSecretKey, this.SourceUseSsl);
        // The service compares the two connections. The result here only chooses which explanatory
        // line is shown.
        var sameServer = this.migrationService.CanUseServerSideCopy(sourceConnection, this.destinationConnection);

        this.ServerRelationInfo = sameServer
            ? "Kaynak ve hedef AYNI sunucu - hizli kopyalama (CopyObject, indirme/yukleme yok) kullanilacak."
            : "Kaynak ve hedef farkli sunucu - normal kopyalama (indir+yukle) kullanilacak.";
    }

    /// <summary>
    /// Fills endpoint, keys and SSL from the provisioning settings; the bucket comes from the
    /// catalog match instead. A null result or any exception only sets a status line.
    /// </summary>
    private void PrefillSourceConnectionFromProvisioning()
    {
        try
        {
            var settings = this.provisioningSettingsReader.TryReadStorageSettings();
            if (settings is null)
            {
                this.SourceConnectionStatus = "Kaynak baglanti bilgisi bulunamadi - calritix-provisioning.enc dosyasi eksik/okunamiyor, elle girilmesi gerekiyor.";
                return;
            }

            this.SourceEndpoint = settings.Endpoint;
            this.SourceAccessKey = settings.AccessKey;
            this.SourceSecretKey = settings.SecretKey;
            this.SourceUseSsl = settings.UseSsl;
            this.SourceConnectionStatus = "Kaynak baglanti bilgisi (Endpoint/AccessKey/SecretKey) provizyon dosyasindan otomatik alindi.";
        }
        catch
        {
            this.SourceConnectionStatus = "Kaynak baglanti bilgisi okunamadi - elle girilmesi gerekiyor.";
        }
    }

    private void Browse()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Eski backup-history.db dosyasini sec",
            Filter = "LiteDB veritabani (*.db)|*.db|Tum dosyalar (*.*)|*.*",
            CheckFileExists = true,
        };

        // ShowDialog returns a nullable bool, so only an explicit OK sets the path, and that
        // setter starts the preview.
        if (dialog.ShowDialog() == true)
        {
            this.BackupHistoryDbPath = dialog.FileName;
        }
    }

    private async Task PreviewAsync(string path)
    {
        // A missing file is reported before IsBusy is set, so nothing is locked for an invalid
        // path.
        if (!File.Exists(path))
        {
            this.PreviewSummary = string.Empty;
            this.StatusMessage = $"Gecerli bir backup-history.db dosyasi degil: {path}";
            return;
        }

        try
        {
            this.IsBusy = true;
            this.StatusMessage = "Onizleniyor...";

            // The window is read on the UI thread before Task.Run, so the background work uses a
            // fixed value even if the user edits it meanwhile.
            var lookbackDaysSnapshot = this.MaxLookbackDays;
            // The file is opened twice on a pool thread: once for the display summary and once for
            // the successful detail records that form the plan.
            var (summary, details, excludedCount) = await Task.Run(() =>
            {
                var summary = BuildPreviewSummary(path);
                var allDetails = LegacyBackupHistoryReader.ReadSuccessfulDetails(path);
                var filtered = FilterByLookbackWindow(allDetails, lookbackDaysSnapshot, out var excluded);
                return (summary, filtered, excluded);
            }).ConfigureAwait(true);

            // ConfigureAwait(true) brings execution back to the UI thread before these bound
            // properties are written.
            this.PreviewSummary = summary;
            this.legacyDetails = details;
            this.MigrationPlanSummary = BuildMigrationPlanSummary(details);
            // The excluded count is mentioned only when the window is active, because a zero or
            // negative window excludes nothing.
            this.StatusMessage = lookbackDaysSnapshot > 0
                ? $"Onizleme tamamlandi ({details.Count} basarili kayit tasima icin uygun, veri iceren son {lookbackDaysSnapshot} farkli gun ile sinirlandi - {excludedCount} kayit bu pencerenin disinda kaldigi icin haric tutuldu)."
                : $"Onizleme tamamlandi ({details.Count} basarili kayit tasima icin uygun).";
        }
        catch (Exception exception)
        {
            // Any read or filter failure empties the plan, so a broken file cannot leave a stale
            // plan enabled.
            this.PreviewSummary = string.Empty;
            this.legacyDetails = Array.Empty<LegacyBackupDetail>();
            this.MigrationPlanSummary = string.Empty;
            this.StatusMessage = $"Onizleme basarisiz: {exception.Message}";
        }
        finally
        {
            this.IsBusy = false;
            // The plan changed outside a property setter, so the migration command is refreshed
            // explicitly.
            this.StartMigrationCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Keeps records whose StartedAt calendar date is among the N most recent distinct dates with
    /// data; days without data do not count. For example, records on days 1, 1, 2, 5, 9 with N = 2
    /// keep days 9 and 5, so 2 are kept and 3 excluded.
    /// </summary>
    private static IReadOnlyList<LegacyBackupDetail> FilterByLookbackWindow(
        IReadOnlyList<LegacyBackupDetail> details,
        int maxLookbackDays,
        out int excludedCount)
    {
        // A zero or negative window returns the input unchanged, with nothing excluded.
        if (maxLookbackDays <= 0)
        {
            excludedCount = 0;
            return details;
        }

        var mostRecentDistinctDays = details
            .Select(d => d.StartedAt.Date)
            .Distinct()
            .OrderByDescending(date => date)
            .Take(maxLookbackDays)
            .ToHashSet();

        var filtered = details
            .Where(d => mostRecentDistinctDays.Contains(d.StartedAt.Date))
            .ToList();

        // The excluded count is the input size minus the kept size.
        excludedCount = details.Count - filtered.Count;
        return filtered;
    }

    private static string BuildMigrationPlanSummary(IReadOnlyList<LegacyBackupDetail> details)
    {
        // An empty plan gets a fixed message, so the division and joins below only run with at
        // least one record.
        if (details.Count == 0)
        {
            return "Tasinacak basarili/silinmemis kayit bulunamadi.";
        }

        // Runs are counted by distinct RunId. Size is shown in bytes and in GB of 1024³ bytes, so
        // 5,368,709,120 bytes shows as 5.0.
        var runCount = details.Select(d => d.RunId).Distinct().Count();
        var totalBytes = details.Sum(d => d.SizeBytes);
        var databases = details.Select(d => d.DatabaseName).Distinct().OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase);

        var lines = new List<string>
        {
            $"Tasima plani: {details.Count} basarili dosya, {runCount} calistirma (run).",
            $"Toplam boyut: {totalBytes:N0} bayt (~{totalBytes / 1024.0 / 1024.0 / 1024.0:N1} GB)",
            $"Veritabanlari: {string.Join(", ", databases)}",
        };

        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>
    /// Bkz. ScanRawBucketCommand. Kaynak bilgileri (Endpoint/AccessKey/SecretKey/Bucket) icin
    /// ayni SourceEndpoint/SourceAccessKey/SourceSecretKey/SourceBucket alanlari (ve provisioning'den
    /// otomatik doldurma) yeniden kullaniliyor - ek bir baglanti alani yok.
    /// </summary>
    private bool CanScanRawBucket() =>
        !this.IsBusy
        && !string.IsNullOrWhiteSpace(this.SourceEndpoint)
        && !string.IsNullOrWhiteSpace(this.SourceAccessKey)
        && !string.IsNullOrWhiteSpace(this.SourceSecretKey)
        && !string.IsNullOrWhiteSpace(this.SourceBucket);

    /// <summary>
    /// Bkz. ScanRawBucketCommand. <see cref="PreviewAsync"/>'deki gibi ayni BuildMigrationPlanSummary/
    /// FilterByLookbackWindow/PreviewSummary yolunu kullanir - yalnizca kayit KAYNAGI farkli (ham
    /// bucket taramasi, bkz. LegacyRawBucketScanner).
    /// </summary>
    private async Task ScanRawBucketAsync()
    {
        // Repeats the CanScanRawBucket checks, so a call that bypasses the predicate still stops
        // with a status message.
        if (string.IsNullOrWhiteSpace(this.SourceEndpoint)
            || string.IsNullOrWhiteSpace(this.SourceAccessKey)
            || string.IsNullOrWhiteSpace(this.SourceSecretKey)
            || string.IsNullOrWhiteSpace(this.SourceBucket))
        {
            this.StatusMessage = "Bucket'i taramak icin once Kaynak (Endpoint/AccessKey/SecretKey/Bucket) alanlarini doldurun.";
            return;
        }

        try
        {
            this.IsBusy = true;
            this.StatusMessage = "Bucket taraniyor (backup-history.db KULLANILMADAN)...";
            // The old plan is cleared before scanning, so a failed scan leaves no earlier plan
            // enabled.
            this.legacyDetails = Array.Empty<LegacyBackupDetail>();
            this.MigrationPlanSummary = string.Empty;
            this.MigrationResultSummary = string.Empty;

            var sourceConnection = new MigrationTargetConnection(
                this.SourceEndpoint,
                this.SourceBucket,
                this.SourceAccessKey,
                this.SourceSecretKey,
                this.SourceUseSsl);

            var lookbackDaysSnapshot = this.MaxLookbackDays;
            // The scan is awaited on the UI context with no cancellation. It returns every backup
            // file found plus warning lines.
            var (allDetails, warnings) = await LegacyRawBucketScanner
                .ScanAsync(this.migrationService, sourceConnection, CancellationToken.None).ConfigureAwait(true);

            // The same lookback filter as the history-file preview, with the same window
            // semantics.
            var details = FilterByLookbackWindow(allDetails, lookbackDaysSnapshot, out var excludedCount);

            this.legacyDetails = details;
            this.MigrationPlanSummary = BuildMigrationPlanSummary(details);

            // Only the first 10 warnings are listed, with the full count in the heading.
            var warningText = warnings.Count > 0
                ? $"{Environment.NewLine}{Environment.NewLine}{warnings.Count} uyari (ilk 10 gosteriliyor):{Environment.NewLine}{string.Join(Environment.NewLine, warnings.Take(10))}"
                : string.Empty;

            var rangeText = string.Empty;
            if (allDetails.Count > 0)
            {
                // Both date lists are sorted ascending, so index 0 is the oldest day and ^1 the
                // newest; the Count check above keeps allDates non-empty.
                var allDates = allDetails.Select(d => d.StartedAt.Date).Distinct().OrderBy(d => d).ToList();
                var migratedDates = details.Select(d => d.StartedAt.Date).Distinct().OrderBy(d => d).ToList();
                rangeText =
                    $"{Environment.NewLine}{Environment.NewLine}Taranan verideki tarih araligi: {allDates[0]:yyyy-MM-dd} .. {allDates[^1]:yyyy-MM-dd} ({allDates.Count} farkli gun)." +
                    $"{Environment.NewLine}Tasima icin SECILEN gunler ({migratedDates.Count}): {string.Join(", ", migratedDates.Select(d => d.ToString("yyyy-MM-dd")))}";
            }

            this.PreviewSummary = $"Ham bucket tarama tamamlandi - '{this.SourceBucket}' bucket'inda (mssql-databases/ altinda) {allDetails.Count} yedek dosyasi bulundu."
                + rangeText
                + warningText;

            this.StatusMessage = lookbackDaysSnapshot > 0
                ? $"Bucket taramasi tamamlandi ({details.Count} dosya tasima icin uygun, veri iceren son {lookbackDaysSnapshot} farkli gun ile sinirlandi - {excludedCount} dosya bu pencerenin disinda kaldigi icin haric tutuldu)."
                : $"Bucket taramasi tamamlandi ({details.Count} dosya tasima icin uygun).";
        }
        catch (Exception exception)
        {
            // On failure the plan, plan summary and preview are all emptied.
            this.legacyDetails = Array.Empty<LegacyBackupDetail>();
            this.MigrationPlanSummary = string.Empty;
            this.PreviewSummary = string.Empty;
            this.StatusMessage = $"Bucket taramasi basarisiz: {exception.Message}";
        }
        finally
        {
            this.IsBusy = false;
            this.StartMigrationCommand.RaiseCanExecuteChanged();
        }
    }

    private bool CanStartMigration()
    {
        // Migration needs: not busy, a tenant, a subscription, a resolved destination and a
        // non-empty plan. A machine is optional.
        if (this.IsBusy || this.SelectedTenant is null || this.SelectedSubscription is null || this.destinationConnection is null || this.legacyDetails.Count == 0)
        {
            return false;
        }

        // All four source fields must be filled; SSL is not checked.
        if (string.IsNullOrWhiteSpace(this.SourceEndpoint)
            || string.IsNullOrWhiteSpace(this.SourceAccessKey)
            || string.IsNullOrWhiteSpace(this.SourceSecretKey)
            || string.IsNullOrWhiteSpace(this.SourceBucket))
        {
            return false;
        }

        return true;
    }

    private async Task StartMigrationAsync()
    {
        // The command can be run without its predicate, so the essentials are checked again.
        if (this.SelectedTenant is null || this.destinationConnection is null || this.legacyDetails.Count == 0)
        {
            return;
        }

        // The API key is read from provisioning settings on every run. It is used for both the
        // catalog and the configuration uploads.
        var clientApiKey = this.provisioningSettingsReader.TryReadGeneralSettings()?.PlatformApiKey;
        if (string.IsNullOrWhiteSpace(clientApiKey))
        {
            this.StatusMessage = "Provizyon dosyasi (calritix-provisioning.enc) bulunamadi/okunamadi - once bu dosyayi proje kok dizinine kopyalayin.";
            return;
        }

        if (this.SelectedSubscription is null)
        {
            this.StatusMessage = "Hedef abonelik cozumlenemedi - lutfen 'Abonelik' alanindan bir abonelik secin.";
            return;
        }

        // Both ids must parse as Guids. They are then written back with Guid.ToString, so object
        // keys use the standard hyphenated lowercase form whatever the input casing.
        if (!Guid.TryParse(this.SelectedTenant.TenantId, out var tenantId)
            || !Guid.TryParse(this.SelectedSubscription.SubscriptionId, out var subscriptionId))
        {
            this.StatusMessage = "Kiraci/abonelik kimligi cozumlenemedi.";
            return;
        }

        Guid? tenantMachineId = null;
        if (this.SelectedMachine is not null)
        {
            // A selected machine with an unparsable id stops the run instead of falling back to
            // the layout without a machine.
            if (!Guid.TryParse(this.SelectedMachine.MachineId, out var parsedTenantMachineId))
            {
                this.StatusMessage = "Secili makinenin kimligi cozumlenemedi.";
                return;
            }

            tenantMachineId = parsedTenantMachineId;
        }

        // Acik onay - veri, kullanicinin bilincli olarak hangi kiraci/hedefe gonderildigini
        // anlamaden yolda degistirilemez/geri alinamaz sekilde yazilir.
        var endpointSegment = tenantMachineId.HasValue
            ? $"'{this.SelectedTenant.Title}' kiracisinin ({this.SelectedMachine!.DisplayName}) Chrono Backup depolamasina KOPYALANACAK, ardindan (musteri listesinde eslesme varsa) Yedekleme Ayari (Hedef+Kaynak+Is) da otomatik olusturulup buluta yuklenecek."
            : $"'{this.SelectedTenant.Title}' kiracisinin Chrono Backup depolamasina, HENUZ bir makine secilmedigi icin ESKI (client-segmentsiz) semaya KOPYALANACAK. Bu kiraci icin ILK GERCEK istemci aktive edildiginde, o istemci bu veriyi Bulut Kurtarma ile OTOMATIK bulacak - Yedekleme Ayari (Hedef+Kaynak+Is) bu adimda OLUSTURULMAYACAK.";

        // Only a Yes answer proceeds; any other answer returns with nothing changed.
        var answer = System.Windows.MessageBox.Show(
            $"{legacyDetails.Count} dosya {endpointSegment}{Environment.NewLine}Kaynaktaki (eski) veriye dokunulmayacak, hicbir sey silinmeyecek.{Environment.NewLine}{Environment.NewLine}Devam edilsin mi?",
            "Tasimayi Baslat",
            System.Windows.MessageBoxButton.YesNo,
            System.Windows.MessageBoxImage.Question);

        if (answer != System.Windows.MessageBoxResult.Yes)
        {
            return;
        }

        // The source connection is taken from the fields as they are after confirmation.
        var sourceConnection = new MigrationTargetConnection(
            this.SourceEndpoint,
            this.SourceBucket,
            this.SourceAccessKey,
            this.SourceSecretKey,
            this.SourceUseSsl);

        var tenantIdText = tenantId.ToString();
        var subscriptionIdText = subscriptionId.ToString();
        var tenantMachineIdText = tenantMachineId?.ToString();

        // Each plan record is paired with its new object key. A null machine id selects the layout
        // without a client segment. The same list feeds both copy and catalog upload, so their
        // keys agree.
        var items = legacyDetails
            .Select(detail => new LegacyMigrationItem(
                detail,
                LegacyObjectKeyBuilder.BuildNewObjectKey(tenantIdText, subscriptionIdText, tenantMachineIdText, detail)))
            .ToList();

        try
        {
            this.IsBusy = true;
            this.MigrationResultSummary = string.Empty;
            this.CopyLogEntries.Clear();
            this.StatusMessage = $"Dosyalar kopyalaniyor (0/{items.Count})...";
            this.IsMigrationProgressVisible = true;
            this.MigrationProgressValue = 0;
            // Progress starts at zero with a maximum of at least 1, so zero items still give a
            // valid range.
            this.MigrationProgressMaximum = Math.Max(items.Count, 1);

            // These counters are captured by the progress callback and changed only inside
            // dispatcher operations, so all updates happen on the UI thread.
            var runningCopied = 0;
            var runningSkipped = 0;
            var runningFailed = 0;

            // The callback marshals each progress report onto the UI dispatcher and hands back
            // that operation's Task.
            var copyResult = await this.migrationService.CopyObjectsAsync(
                items,
                sourceConnection,
                this.destinationConnection,
                (total, done, objectKey, outcome) => System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    this.StatusMessage = $"Dosyalar kopyalaniyor ({done}/{total})...";
                    this.MigrationProgressMaximum = Math.Max(total, 1);
                    this.MigrationProgressValue = done;

                    // Any outcome other than the three named ones is shown and counted as a
                    // failure. A server-side copy counts as copied.
                    var label = outcome switch
                    {
                        LegacyMigrationItemOutcome.Copied => "Kopyalandi",
                        LegacyMigrationItemOutcome.ServerSideCopied => "Kopyalandi (hizli - sunucu tarafinda)",
                        LegacyMigrationItemOutcome.Skipped => "Atlandi (zaten vardi)",
                        _ => "BASARISIZ",
                    };
                    switch (outcome)
                    {
                        case LegacyMigrationItemOutcome.Copied:
                        case LegacyMigrationItemOutcome.ServerSideCopied:
                            runningCopied++;
                            break;
                        case LegacyMigrationItemOutcome.Skipped:
                            runningSkipped++;
                            break;
                        default:
                            runningFailed++;
                            break;
                    }

                    this.CopyLogEntries.Add($"{label}: {objectKey}");
                    // This running line is replaced by the final summary once copying ends.
                    this.MigrationResultSummary = $"Devam ediyor... {runningCopied} kopyalandi, {runningSkipped} atlandi, {runningFailed} basarisiz ({done}/{total}).";
                }).Task,
                CancellationToken.None).ConfigureAwait(true);

            // The catalog upload follows copying whatever the copy counts were, using the same
            // items and destination.
            this.StatusMessage = "Katalog kayitlari yukleniyor...";
            this.MigrationResultSummary = $"Dosya kopyalama tamamlandi: {copyResult.Copied} kopyalandi, {copyResult.Skipped} atlandi, {copyResult.Failed} basarisiz. Simdi katalog kayitlari yukleniyor...";

            var catalogResult = await this.migrationService.UploadCatalogAsync(
                items,
                this.destinationConnection,
                tenantId,
                subscriptionId,
                tenantMachineId,
                clientApiKey,
                CancellationToken.None).ConfigureAwait(true);

            var copyLine = $"Dosya kopyalama: {copyResult.Copied} kopyalandi, {copyResult.Skipped} atlandi (zaten vardi), {copyResult.Failed} basarisiz (toplam {copyResult.Total}).";
            // The fast-path count is added only when at least one server-side copy happened.
            if (copyResult.ServerSideCopied > 0)
            {
                copyLine += $" [{copyResult.ServerSideCopied} tanesi hizli yolla - sunucu tarafinda, indirme/yukleme olmadan]";
            }

            var summaryLines = new List<string>
            {
                copyLine,
                $"Katalog yukleme: {catalogResult.Uploaded} calistirma (run) yuklendi, {catalogResult.Failed} basarisiz (toplam {catalogResult.TotalRuns}).",
            };

            if (copyResult.Errors.Count > 0)
            {
                summaryLines.Add(string.Empty);
                summaryLines.Add("Kopyalama hatalari:");
                summaryLines.AddRange(copyResult.Errors);
            }

            if (catalogResult.Errors.Count > 0)
            {
                summaryLines.Add(string.Empty);
                summaryLines.Add("Katalog hatalari:");
                summaryLines.AddRange(catalogResult.Errors);
            }

            this.MigrationResultSummary = string.Join(Environment.NewLine, summaryLines);
            // The status reports full success only when both copy and catalog failures are zero.
            this.StatusMessage = copyResult.Failed == 0 && catalogResult.Failed == 0
                ? "Tasima tamamlandi."
                : "Tasima hatalarla tamamlandi - asagidaki detaylara bakin.";

            // A backup configuration is built only when a machine was chosen; without one, a note
            // is appended instead.
            if (tenantMachineId.HasValue)
            {
                await this.BuildAndUploadConfigurationCoreAsync(tenantId, subscriptionId, tenantMachineId.Value, clientApiKey).ConfigureAwait(true);
            }
            else
            {
                this.AppendToMigrationResultSummary(
                    "Yedekleme Ayari OLUSTURULMADI: henuz bir makine secilmedi (bu kiraci icin aktif bir TenantMachine yok) - veri 'B Secenegi' (client-segmentsiz) semaya tasindi, bu kiracinin ILK GERCEK istemci aktivasyonunda Bulut Kurtarma ile OTOMATIK bulunacak. Yedekleme Ayari o istemcinin KENDI kurulum sihirbazindan normal sekilde olusturulur.");
            }
        }
        catch (Exception exception)
        {
            // On an exception, MigrationResultSummary keeps whatever progress text was last
            // written, and the status carries the message.
            this.StatusMessage = $"Tasima basarisiz: {exception.Message}";
        }
        finally
        {
            // Clearing busy refreshes all commands. The explicit refresh covers the changed plan
            // state as well.
            this.IsBusy = false;
            this.StartMigrationCommand.RaiseCanExecuteChanged();
        }
    }

    private async Task BuildAndUploadConfigurationCoreAsync(Guid tenantId, Guid subscriptionId, Guid tenantMachineId, string clientApiKey)
    {
        // Without a catalog match the copied data stays in place and only a note is added.
        // Rerunning after adding the entry repeats the whole migration.
        if (this.matchedCatalogEntry is null)
        {
            this.AppendToMigrationResultSummary(
                "Yedekleme Ayari OLUSTURULMADI: bu kiraci icin musteri listesinde bir eslesme yok ('Listeyi Duzenle...' ile ekleyip Tasimayi Baslat'i tekrar calistirabilirsiniz - tasimanin kendisi yukarida zaten tamamlandi).");
            return;
        }

        // Database names come from the whole plan. Blanks are dropped, duplicates removed ignoring
        // case, and the rest sorted for the builder.
        var legacyDatabaseNames = this.legacyDetails
            .Select(detail => detail.DatabaseName)
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Build runs outside the try below, so its exceptions reach StartMigrationAsync's catch
        // rather than the configuration message.
        var buildResult = LegacyBackupConfigurationBuilder.Build(
            this.matchedCatalogEntry,
            tenantId,
            subscriptionId,
            tenantMachineId,
            this.destinationConnection!,
            legacyDatabaseNames);

        try
        {
            this.StatusMessage = "Yedekleme ayari buluta yukleniyor...";

            // A false return is reported as a failed upload rather than thrown.
            var configUploaded = await this.migrationService.UploadBackupConfigurationAsync(
                buildResult.Configuration,
                this.destinationConnection!,
                tenantId,
                subscriptionId,
                tenantMachineId,
                clientApiKey,
                CancellationToken.None).ConfigureAwait(true);

            var lines = new List<string>
            {
                string.Empty,
                "--- Yedekleme Ayari (Bulut) ---",
                configUploaded ? "Yukleme basarili." : "Yukleme BASARISIZ.",
                $"Hedefler: {buildResult.Configuration.StorageTargets.Count}",
                $"Kaynaklar: {buildResult.Configuration.DatabaseSources.Count}",
                $"Yedekleme isleri: {buildResult.Configuration.Jobs.Count}",
            };

            foreach (var job in buildResult.Configuration.Jobs)
            {
                lines.Add($"  - {job.Name}  (cron: {job.CronExpression})");
            }

            if (buildResult.Warnings.Count > 0)
            {
                lines.Add(string.Empty);
                lines.Add("Uyarilar:");
                lines.AddRange(buildResult.Warnings);
            }

            // The configuration block is appended below the migration summary, not in place of it.
            this.AppendToMigrationResultSummary(string.Join(Environment.NewLine, lines));
            this.StatusMessage = configUploaded ? "Tasima tamamlandi, yedekleme ayari yuklendi." : "Tasima tamamlandi, ancak yedekleme ayari yuklenemedi.";
        }
        catch (Exception exception)
        {
            this.AppendToMigrationResultSummary($"Yedekleme ayari olusturma/yukleme basarisiz: {exception.Message}");
            this.StatusMessage = "Tasima tamamlandi, ancak yedekleme ayari olusturma/yukleme basarisiz oldu.";
        }
    }

    private void AppendToMigrationResultSummary(string text)
    {
        // The first text gets no leading newline when the summary is still empty.
        this.MigrationResultSummary = string.IsNullOrEmpty(this.MigrationResultSummary)
            ? text
            : this.MigrationResultSummary + Environment.NewLine + text;
    }

    private static string BuildPreviewSummary(string dbPath)
    {
        // Opens the LiteDB file read-only with a direct connection; the using declaration disposes
        // it when the method returns.
        var connectionString = new LiteDB.ConnectionString
        {
            Filename = dbPath,
            Connection = LiteDB.ConnectionType.Direct,
            ReadOnly = true,
        };

        using var database = new LiteDB.LiteDatabase(connectionString);
        // Every collection is listed with its record count, sorted ordinally by name.
        var collectionNames = database.GetCollectionNames().OrderBy(n => n, StringComparer.Ordinal).ToList();

        var lines = new List<string>
        {
            $"Dosya: {dbPath}",
            $"Koleksiyon sayisi: {collectionNames.Count}",
            string.Empty,
        };

        foreach (var name in collectionNames)
        {
            var count = database.GetCollection(name).Count();
            lines.Add($"- {name}: {count} kayit");
        }

        if (collectionNames.Contains("backup_details", StringComparer.Ordinal))
        {
            var details = database.GetCollection("backup_details").FindAll().ToList();

            lines.Add(string.Empty);
            lines.Add("backup_details detayi:");
            // The success and failure counts test the same field against true with == and !=, so
            // together they give the collection's record count.
            lines.Add($"  Basarili: {details.Count(d => d["Success"] == true)}");
            lines.Add($"  Basarisiz: {details.Count(d => d["Success"] != true)}");
            lines.Add($"  Silinmis isaretli (IsDeleted): {details.Count(d => d["IsDeleted"] == true)}");

            // Blank database names are dropped before the distinct, culture-sorted list is shown.
            var databaseNames = details
                .Select(d => d["DatabaseName"].AsString)
                .Where(n => !string.IsNullOrWhiteSpace(n))
                .Distinct()
                .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
            lines.Add($"  Veritabanlari ({databaseNames.Count}): {string.Join(", ", databaseNames)}");

            // The byte total is added only for a non-empty collection, with GB computed as bytes
            // divided by 1024³.
            if (details.Count > 0)
            {
                var totalBytes = details.Sum(d => d["SizeBytes"].AsInt64);
                lines.Add($"  Toplam boyut: {totalBytes:N0} bayt (~{totalBytes / 1024.0 / 1024.0 / 1024.0:N1} GB)");
            }

            // Only StartedAt values stored as dates are used for the oldest and newest times;
            // others are skipped.
            var startTimes = details.Where(d => d["StartedAt"].IsDateTime).Select(d => d["StartedAt"].AsDateTime).ToList();
            if (startTimes.Count > 0)
            {
                lines.Add($"  En eski: {startTimes.Min():dd.MM.yyyy HH:mm}");
                lines.Add($"  En yeni: {startTimes.Max():dd.MM.yyyy HH:mm}");
            }
        }

        if (collectionNames.Contains("backup_runs", StringComparer.Ordinal))
        {
            var runs = database.GetCollection("backup_runs").FindAll().ToList();
            // Runs are grouped by their Result string, with the most frequent result listed first.
            var byResult = runs.GroupBy(r => r["Result"].AsString).OrderByDescending(g => g.Count());

            lines.Add(string.Empty);
            lines.Add("backup_runs sonuc dagilimi:");
            foreach (var group in byResult)
            {
                lines.Add($"  {group.Key}: {group.Count()}");
            }
        }

        return string.Join(Environment.NewLine, lines);
    }
}

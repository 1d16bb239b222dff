/*
 * Loads validation rows from either the storage-usage service or the user-limit service, depending
 * on which dimension is selected. Both row kinds are mapped to one display row type and cached in
 * allRows. Rows then holds the subset for the selected tenant. Switching dimension reloads from
 * the services, while changing the tenant only re-filters the cached rows. Each refresh rebuilds
 * the tenant choices from the loaded data.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Depolama ya da kullanıcı limiti validasyonlarını tenant bazında listeleyen salt okunur
/// görünüm modeli.
/// </summary>
public sealed class ValidationReportViewModel : ViewModelBase
{
    private readonly IStorageUsageService storageUsageService;
    private readonly IUserLimitValidationService userLimitValidationService;
    private bool hasItems;
    /// <summary>
    /// True while RefreshAsync rebuilds TenantOptions, so a SelectedTenant change made during that
    /// rebuild does not run ApplyFilter against half-built state.
    /// </summary>
    private bool isBulkUpdating;
    private ValidationReportRow? selectedRow;

    /// <summary>
    /// Unfiltered rows from the last completed load; Rows is the filtered view of this list.
    /// </summary>
    private readonly List<ValidationReportRow> allRows = new();
    private string statusMessage = "Validasyon raporu henüz yüklenmedi.";
    /// <summary>
    /// Both dimension properties read this one flag, so they are always opposites.
    /// </summary>
    private bool isStorageDimension = true;
    private NamedFilterOption selectedTenant = NamedFilterOption.All;

    public ValidationReportViewModel(IStorageUsageService storageUsageService, IUserLimitValidationService userLimitValidationService)
    {
        this.storageUsageService = storageUsageService;
        this.userLimitValidationService = userLimitValidationService;
        // Nothing is loaded until this command or a dimension switch runs RefreshAsync, so the
        // initial status message stays until then.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    public ObservableCollection<ValidationReportRow> Rows { get; } = new();

    /// <summary>
    /// Etkin boyutun satırlarında görülen tenantların listesi ("Tümü" seçeneğiyle birlikte);
    /// <see cref="RefreshAsync"/> her çalıştığında yeniden üretilir.
    /// </summary>
    public ObservableCollection<NamedFilterOption> TenantOptions { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public ValidationReportRow? SelectedRow
    {
        get => selectedRow;
        set => SetProperty(ref selectedRow, value);
    }

    public bool IsStorageDimensionSelected
    {
        get => isStorageDimension;
        set
        {
            // A false assignment is ignored; only the side set to true changes the dimension, so
            // deselecting one option cannot flip the dimension back.
            if (value)
            {
                SetDimension(storage: true);
            }
        }
    }

    public bool IsUserDimensionSelected
    {
        get => !isStorageDimension;
        set
        {
            if (value)
            {
                SetDimension(storage: false);
            }
        }
    }

    public NamedFilterOption SelectedTenant
    {
        get => selectedTenant;
        set
        {
            // A null value becomes All, so the getter never returns null.
            var normalized = value ?? NamedFilterOption.All;
            // SetProperty reports whether the value changed; during a bulk update the filter is
            // skipped because RefreshAsync applies it itself afterwards.
            if (SetProperty(ref selectedTenant, normalized) && !isBulkUpdating)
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

    /// <summary>
    /// Async void, as a command's run is: a failure other than InvalidOperationException reaches
    /// the dispatcher, where the application's unhandled-exception handler reports it.
    /// </summary>
    private async void SetDimension(bool storage)
    {
        // Reselecting the current dimension returns early and does not reload.
        if (isStorageDimension == storage)
        {
            return;
        }

        isStorageDimension = storage;
        OnPropertyChanged(nameof(IsStorageDimensionSelected));
        OnPropertyChanged(nameof(IsUserDimensionSelected));
        await RefreshAsync();
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Validasyon raporu yükleniyor...";
        try
        {
            // The dimension is captured before the await so it can be compared with the current
            // one once the load finishes.
            var storage = isStorageDimension;
            var newRows = storage
                ? (await storageUsageService.ListAsync(cancellationToken).ConfigureAwait(true))
                    .Select(ToRow).ToList()
                : (await userLimitValidationService.ListAsync(cancellationToken).ConfigureAwait(true))
                    .Select(ToRow).ToList();

            // A dimension switch made during the await has started its own refresh, so this older
            // result is dropped rather than shown under the other dimension.
            if (storage != isStorageDimension)
            {
                return;
            }

            isBulkUpdating = true;

            // If the previously selected tenant still appears in the new data it stays selected;
            // otherwise the selection falls back to All, e.g. when the tenant is missing from the
            // other dimension's list.
            var previousTenantId = SelectedTenant.Id;
            allRows.Clear();
            allRows.AddRange(newRows);

            TenantOptions.Clear();
            TenantOptions.Add(NamedFilterOption.All);
            // Several storage rows for one tenant collapse to one option, but Distinct compares
            // the id and title together, so one id under two titles yields two options.
            foreach (var tenant in newRows
                .Select(r => (r.TenantId, r.TenantTitle))
                .Distinct()
                .OrderBy(t => t.TenantTitle, StringComparer.OrdinalIgnoreCase))
            {
                TenantOptions.Add(NamedFilterOption.For(tenant.TenantId, tenant.TenantTitle));
            }

            // Writing the field directly avoids the setter's filtering; ApplyFilter then runs
            // once, after the flag is cleared.
            selectedTenant = TenantOptions.FirstOrDefault(o => o.Id == previousTenantId) ?? NamedFilterOption.All;
            OnPropertyChanged(nameof(SelectedTenant));

            isBulkUpdating = false;
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            // The previous rows and the tenant choices stay as they were; only the status text
            // shows the error.
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        var filtered = allRows.AsEnumerable();
        // An option with a null Id means all tenants.
        if (SelectedTenant.Id is not null)
        {
            filtered = filtered.Where(r => r.TenantId == SelectedTenant.Id);
        }

        Rows.Clear();
        foreach (var row in filtered)
        {
            Rows.Add(row);
        }

        HasItems = Rows.Count > 0;
        // For example, 5 matches gives "5 kayıt."; cached rows with no match gives the no-match
        // text; no cached rows at all gives the no-data text.
        StatusMessage = Rows.Count > 0
            ? $"{Rows.Count} kayıt."
            : allRows.Count > 0
                ? "Filtreyle eşleşen kayıt yok."
                : "Henüz validasyon verisi yok.";
    }

    /// <summary>
    /// The backup figures are shown only when BackupQuotaGb is positive; when it is null or not
    /// positive, only the sync figures appear. Numbers show at most two decimals.
    /// </summary>
    private static ValidationReportRow ToRow(StorageUsageRow row) => new()
    {
        TenantId = row.TenantId,
        TenantTitle = row.CompanyName,
        Dimension = row.ApplicationCode,
        UsedText = row.BackupQuotaGb is > 0 ? $"Senk: {row.SyncUsedGb:0.##} GB / Yedek: {row.BackupUsedGb:0.##} GB" : $"{row.SyncUsedGb:0.##} GB",
        LimitText = row.BackupQuotaGb is > 0 ? $"Senk: {row.SyncQuotaGb:0.##} GB / Yedek: {row.BackupQuotaGb:0.##} GB" : $"{row.SyncQuotaGb:0.##} GB",
        PolicyText = row.QuotaPolicyOverrideText ?? "-",
        StatusText = row.StatusText ?? "-",
    };

    /// <summary>
    /// User-limit rows all share a fixed dimension label, and their counts are rendered as text.
    /// </summary>
    private static ValidationReportRow ToRow(UserLimitValidationRow row) => new()
    {
        TenantId = row.TenantId,
        TenantTitle = row.TenantTitle,
        Dimension = "Kullanıcı Limiti",
        UsedText = $"{row.CurrentUsers} kullanıcı",
        LimitText = $"{row.MaxUsers} kullanıcı",
        PolicyText = row.PolicyText,
        StatusText = row.StatusText,
    };
}

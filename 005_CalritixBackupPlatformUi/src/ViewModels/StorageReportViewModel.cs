/*
 * Builds a storage-capacity report from the storage server list and the platform preferences, with
 * a region filter. A refresh loads both sources at once and maps each server to a row with a
 * status label. It then rebuilds the region options, keeps the previous region if it still exists,
 * and filters the full row set into the bound collection. Changing the selected region refilters
 * immediately, except while a refresh is rebuilding the options.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class StorageReportViewModel : ViewModelBase
{
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly IPlatformSettingsService platformSettingsService;

    private bool hasItems;
    /// <summary>
    /// True only while a refresh replaces rows and region options, so the selection's refilter
    /// stays off until the data is consistent.
    /// </summary>
    private bool isBulkUpdating;

    /// <summary>
    /// The unfiltered result of the last successful refresh; Rows holds only the subset that
    /// matches the selected region.
    /// </summary>
    private readonly List<StorageReportRow> allRows = new();

    private string statusMessage = "Depolama raporu henüz yüklenmedi.";
    private NamedFilterOption selectedRegion = NamedFilterOption.All;

    public ObservableCollection<StorageReportRow> Rows { get; } = new();

    public ObservableCollection<NamedFilterOption> RegionOptions { get; } = new();

    public StorageReportViewModel(
        IStorageServerDirectoryService storageServerDirectoryService,
        IPlatformSettingsService platformSettingsService)
    {
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.platformSettingsService = platformSettingsService;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public NamedFilterOption SelectedRegion
    {
        get => selectedRegion;
        set
        {
            // A null selection falls back to the all-regions option, so the filter never works
            // with a null option.
            value ??= NamedFilterOption.All;

            // Refiltering happens only when the value actually changed.
            if (SetProperty(ref selectedRegion, value) && !isBulkUpdating)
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
        StatusMessage = "Depolama raporu yükleniyor...";

        try
        {
            Task<IReadOnlyList<StorageServerRow>> serversTask = storageServerDirectoryService.ListAsync(cancellationToken);
            Task<PlatformPreferences> preferencesTask = platformSettingsService.LoadAsync(cancellationToken);
            // Both loads run concurrently; after WhenAll the Result reads do not block. Resuming
            // on the captured context keeps the later collection updates on that context.
            await Task.WhenAll(serversTask, preferencesTask).ConfigureAwait(true);

            var servers = serversTask.Result;
            var thresholdPercentage = preferencesTask.Result.DefaultStorageServerWarningThresholdPercentage;

            var rows = servers
                .Select(server => new StorageReportRow
                {
                    StorageServerId = server.StorageServerId,
                    Name = server.Name,
                    RegionDisplay = server.RegionDisplay,
                    RegionId = server.RegionId,
                    TotalCapacityBytes = server.TotalCapacityBytes,
                    UsedCapacityBytes = server.UsedCapacityBytes,
                    UsagePercent = server.UsagePercent,
                    AssignedTenantCount = server.AssignedTenantCount,
                    StatusText = ComputeStatusText(server, thresholdPercentage)
                })
                .ToList();

            isBulkUpdating = true;
            // The region id is captured before RegionOptions is rebuilt, so the user's choice can
            // be restored after the rebuild.
            var previousRegionId = SelectedRegion.Id;

            allRows.Clear();
            allRows.AddRange(rows);

            RegionOptions.Clear();
            RegionOptions.Add(NamedFilterOption.All);
            // Servers without a region are skipped, and a missing region name falls back to the
            // id. Distinct compares the whole (Id, Name) pair, so one id reported under two names
            // yields two options.
            foreach (var region in servers
                         .Where(s => s.RegionId is not null)
                         .Select(s => (Id: s.RegionId!, Name: s.RegionName ?? s.RegionId!))
                         .Distinct()
                         .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase))
            {
                RegionOptions.Add(NamedFilterOption.For(region.Id, region.Name));
            }

            // The backing field is set directly to bypass the setter's refilter, and the change is
            // then announced by hand. If the old region is gone, the selection resets to all.
            selectedRegion = RegionOptions.FirstOrDefault(o => o.Id == previousRegionId) ?? NamedFilterOption.All;
            OnPropertyChanged(nameof(SelectedRegion));
            isBulkUpdating = false;

            ApplyFilter();
        }
        catch (InvalidOperationException error)
        {
            // Only this exception type is shown as the status text; the earlier rows and options
            // stay as they were.
            StatusMessage = error.Message;
        }
    }

    private void ApplyFilter()
    {
        IEnumerable<StorageReportRow> filtered = allRows;
        // An option with a null Id applies no region filter and shows every row.
        if (SelectedRegion.Id is not null)
        {
            filtered = filtered.Where(r => r.RegionId == SelectedRegion.Id);
        }

        Rows.Clear();
        foreach (var item in filtered)
        {
            Rows.Add(item);
        }

        HasItems = Rows.Count > 0;
        // Three outcomes: the count of shown rows, a no-match message when rows exist but none fit
        // the filter, or a no-servers message.
        StatusMessage = Rows.Count > 0
            ? $"{Rows.Count} depolama sunucusu."
            : allRows.Count > 0
                ? "Filtreyle eşleşen depolama sunucusu yok."
                : "Henüz depolama sunucusu yok.";
    }

    /// <summary>
    /// Usage at or above 100 is critical whatever the threshold. Otherwise the threshold fraction
    /// is scaled to percent: with a default of 0.8, 85% is a warning, but a 0.9 override raises the
    /// limit to 90 and gives normal.
    /// </summary>
    private static string ComputeStatusText(StorageServerRow server, double defaultThresholdPercentage)
    {
        if (server.UsagePercent >= 100)
        {
            return "Kritik";
        }

        var thresholdPercent = (server.WarningThresholdPercentageOverride ?? defaultThresholdPercentage) * 100d;
        return server.UsagePercent >= thresholdPercent
            ? "Uyarı"
            : "Normal";
    }
}

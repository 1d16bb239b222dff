/*
 * Loads tenant rows from the directory service, builds a region filter from them and shows the
 * rows of the chosen region. RefreshAsync replaces the cached rows, rebuilds RegionOptions,
 * restores the previous region by id and filters once. Changing SelectedRegion afterwards filters
 * again at once. The isBulkUpdating flag stops the setter from filtering while the options are
 * rebuilt during a refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class TenantOperationsSummaryViewModel : ViewModelBase
{
    /// <summary>
    /// Caches the last successful load; Rows is the filtered view that ApplyFilter rebuilds from
    /// it.
    /// </summary>
    private readonly List<TenantRow> allRows = [];
    private readonly ITenantDirectoryService tenantDirectoryService;
    private bool hasItems;
    private bool isBulkUpdating;
    private string statusMessage = "Kiracı operasyon özeti henüz yüklenmedi.";
    private NamedFilterOption selectedRegion = NamedFilterOption.All;

    public TenantOperationsSummaryViewModel(ITenantDirectoryService tenantDirectoryService)
    {
        this.tenantDirectoryService = tenantDirectoryService;
        this.RefreshCommand = new AsyncRelayCommand(this.RefreshAsync);
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public ObservableCollection<TenantRow> Rows { get; } = [];

    public ObservableCollection<NamedFilterOption> RegionOptions { get; } = [];

    public NamedFilterOption SelectedRegion
    {
        get => this.selectedRegion;
        set
        {
            // A null assignment falls back to All, so SelectedRegion is never null when
            // ApplyFilter reads its Id.
            NamedFilterOption next = value ?? NamedFilterOption.All;
            if (SetProperty(ref this.selectedRegion, next) && !this.isBulkUpdating)
            {
                this.ApplyFilter();
            }
        }
    }

    public bool HasItems
    {
        get => this.hasItems;
        private set => SetProperty(ref this.hasItems, value);
    }

    public string StatusMessage
    {
        get => this.statusMessage;
        private set => SetProperty(ref this.statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        this.StatusMessage = "Kiracı operasyon özeti yükleniyor...";

        try
        {
            IReadOnlyList<TenantRow> tenants = await this.tenantDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);

            // The flag is set only after the await, so a failed load changes neither the rows nor
            // the options.
            this.isBulkUpdating = true;
            string previousRegionId = this.SelectedRegion.Id;

            this.allRows.Clear();
            this.allRows.AddRange(tenants);

            this.RegionOptions.Clear();
            this.RegionOptions.Add(NamedFilterOption.All);
            // Regions come only from tenants that have a RegionId, labelled with RegionName or the
            // id when there is no name, made distinct and sorted case-insensitively by label.
            foreach ((string Id, string Name) region in tenants
                .Where(t => t.RegionId is not null)
                .Select(t => (Id: t.RegionId!, Name: t.RegionName ?? t.RegionId!))
                .Distinct()
                .OrderBy(r => r.Name, StringComparer.OrdinalIgnoreCase))
            {
                this.RegionOptions.Add(NamedFilterOption.For(region.Id, region.Name));
            }

            // The backing field is written and the change announced by hand, so the setter's
            // filtering is skipped; if the previous region is gone, All is chosen.
            this.selectedRegion = this.RegionOptions.FirstOrDefault(o => o.Id == previousRegionId)
                ?? NamedFilterOption.All;
            this.OnPropertyChanged(nameof(this.SelectedRegion));

            this.isBulkUpdating = false;
            this.ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            this.StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        IEnumerable<TenantRow> filtered = this.allRows;

        // An option whose Id is null applies no region filter.
        if (this.SelectedRegion.Id is not null)
        {
            filtered = filtered.Where(r => r.RegionId == this.SelectedRegion.Id);
        }

        this.Rows.Clear();
        foreach (TenantRow row in filtered)
        {
            this.Rows.Add(row);
        }

        // Unlike the machine list, HasItems follows the filtered rows. Example: 5 loaded and none
        // matching gives "Filtreyle eşleşen kiracı yok.".
        this.HasItems = this.Rows.Count > 0;
        this.StatusMessage = this.Rows.Count > 0
            ? $"{this.Rows.Count} kiracı."
            : this.allRows.Count > 0
                ? "Filtreyle eşleşen kiracı yok."
                : "Henüz kiracı verisi yok.";
    }
}

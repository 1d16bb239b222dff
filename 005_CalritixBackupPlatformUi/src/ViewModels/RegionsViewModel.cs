/*
 * Backs the regions screen. RefreshAsync loads regions, the country list and the default-country
 * setting, and keeps every region in allRegions. ApplyFilter copies the rows that match the search
 * into the bound Regions collection. Add, edit, status change and delete each run a modal dialog
 * or guard, call the region directory service with the current user id, then reload. Service
 * failures that surface as InvalidOperationException are caught and shown through StatusMessage.
 * The command guards read SelectedRegion, SearchText and Regions, so the setters of those values
 * re-raise CanExecuteChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Regions;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Shell;
using Microsoft.Win32;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class RegionsViewModel : ViewModelBase
{
    private readonly IRegionDirectoryService regionDirectoryService;
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly IPlatformSettingsService platformSettingsService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<RegionEditDialog> regionEditDialogFactory;
    private readonly Func<RegionDeleteDialog> regionDeleteDialogFactory;
    private readonly WindowThemeManager themeManager;

    /// <summary>
    /// Unfiltered result of the last refresh. ApplyFilter rebuilds Regions from this list, so
    /// searching never queries the service again.
    /// </summary>
    private readonly List<RegionRow> allRegions = new();
    /// <summary>
    /// Replaced with a new list on each refresh, and handed to the edit dialog as its country
    /// choices.
    /// </summary>
    private List<CountryOption> countryOptions = new();
    /// <summary>
    /// Null when the settings load fails with InvalidOperationException or gives no default.
    /// AddAsync uses it to preselect a country.
    /// </summary>
    private Guid? defaultCountryId;
    private bool hasItems;
    private string statusMessage = "Bölgeler henüz yüklenmedi.";
    private string searchText = string.Empty;
    private RegionRow? selectedRegion;

    public RegionsViewModel(
        IRegionDirectoryService regionDirectoryService,
        ICountryDirectoryService countryDirectoryService,
        IPlatformSettingsService platformSettingsService,
        IPlatformSessionStore sessionStore,
        Func<RegionEditDialog> regionEditDialogFactory,
        Func<RegionDeleteDialog> regionDeleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.regionDirectoryService = regionDirectoryService;
        this.countryDirectoryService = countryDirectoryService;
        this.platformSettingsService = platformSettingsService;
        this.sessionStore = sessionStore;
        this.regionEditDialogFactory = regionEditDialogFactory;
        this.regionDeleteDialogFactory = regionDeleteDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedRegion is not null);
        // Activate is enabled only for an inactive row and Deactivate only for an active one.
        // ChangeStatusAsync repeats the check in case it runs without these guards.
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(true, ct), () => SelectedRegion is not null && !SelectedRegion.IsActive);
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(false, ct), () => SelectedRegion is not null && SelectedRegion.IsActive);
        // Delete is enabled only when no storage servers or tenants are counted on the row.
        // DeleteAsync does not check these counts itself.
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedRegion is not null && SelectedRegion.StorageServerCount == 0 && SelectedRegion.TenantCount == 0);
        // Setting SearchText only re-evaluates this guard and does not filter. The filter runs
        // when this command runs or when a refresh completes.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // A change to Regions does not raise this guard by itself, so ApplyFilter raises it after
        // rebuilding the list.
        ExportCommand = new RelayCommand(Export, () => Regions.Count > 0);
    }

    public ObservableCollection<RegionRow> Regions { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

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

    public RegionRow? SelectedRegion
    {
        get => selectedRegion;
        set
        {
            // Edit, activate, deactivate and delete all read SelectedRegion in their guards, so
            // each one is re-evaluated when it changes.
            if (SetProperty(ref selectedRegion, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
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
        StatusMessage = "Bölgeler yükleniyor...";
        try
        {
            // Both lists are fetched before any field changes. If either call throws, the previous
            // list and country options stay as they were.
            IReadOnlyList<RegionRow> items = await regionDirectoryService.ListAsync(false, cancellationToken).ConfigureAwait(true);
            IReadOnlyList<CountryRow> countries = await countryDirectoryService.ListAsync(true, cancellationToken).ConfigureAwait(true);

            // Guid.Parse throws FormatException on a malformed id, and the handler below does not
            // catch that type.
            countryOptions = countries
                .Select(c => new CountryOption(Guid.Parse(c.CountryId), c.Name))
                .ToList();

            // A settings failure is not fatal. It only clears the default country, and the region
            // list still loads.
            try
            {
                var prefs = await platformSettingsService.LoadAsync(cancellationToken).ConfigureAwait(true);
                defaultCountryId = prefs.DefaultCountryId;
            }
            catch (InvalidOperationException)
            {
                defaultCountryId = null;
            }

            allRegions.Clear();
            allRegions.AddRange(items);

            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        // Trimming lets "  north " match a region named "North". A null or blank term keeps every
        // row.
        string? term = SearchText?.Trim();
        IEnumerable<RegionRow> filtered = allRegions;

        if (!string.IsNullOrWhiteSpace(term))
        {
            // Name and CountryName are used without a null check. ProvinceName and Code are
            // checked because they can be null.
            filtered = allRegions.Where(r =>
                r.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                || r.CountryName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (r.ProvinceName is not null && r.ProvinceName.Contains(term, StringComparison.OrdinalIgnoreCase))
                || (r.Code is not null && r.Code.Contains(term, StringComparison.OrdinalIgnoreCase)));
        }

        // The id is captured before the list is rebuilt. Rows from a new load are new objects, so
        // the selection is matched by RegionId and not by reference.
        string? previouslySelectedId = SelectedRegion?.RegionId;

        Regions.Clear();
        foreach (RegionRow row in filtered)
        {
            Regions.Add(row);
        }

        // If the selected row is filtered out or no longer exists, the selection becomes null and
        // the selection-dependent commands are disabled.
        SelectedRegion = Regions.FirstOrDefault(r => r.RegionId == previouslySelectedId);
        // This is based on the unfiltered list, so it stays true even when the search hides every
        // row.
        HasItems = allRegions.Count > 0;
        // Example: with 10 regions and 3 matches the status reads "3 / 10 bölge (filtrelendi).".
        // With all 10 matching it reads "10 bölge.", and with no regions it shows the empty
        // message.
        StatusMessage = allRegions.Count == 0
            ? "Henüz bölge yok."
            : Regions.Count == allRegions.Count
                ? $"{allRegions.Count} bölge."
                : $"{Regions.Count} / {allRegions.Count} bölge (filtrelendi).";
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        // The factory gives a new dialog for each call. Its DataContext must be a
        // RegionEditViewModel, or the cast below throws InvalidCastException.
        RegionEditDialog dialog = regionEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        RegionEditViewModel viewModel = (RegionEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Bölge";
        viewModel.CountryOptions = countryOptions;
        // If the default id is not among the current options, FirstOrDefault returns null and no
        // country is preselected.
        if (defaultCountryId is Guid dcid)
        {
            viewModel.SelectedCountry = countryOptions.FirstOrDefault(o => o.CountryId == dcid);
        }

        // ShowDialog returns a nullable bool, and both false and null count as cancel.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Bölge ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Bölge oluşturuluyor...";
            // After success the list reloads so it shows the server's state. The refresh then
            // overwrites the "created" message with its own count message.
            await regionDirectoryService.CreateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bölge oluşturuldu.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedRegion is null)
        {
            return;
        }

        // Captured so the update uses the id of the row the dialog was opened for.
        RegionRow selected = SelectedRegion;
        RegionEditDialog dialog = regionEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        RegionEditViewModel viewModel = (RegionEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Bölgeyi Düzelt";
        viewModel.CountryOptions = countryOptions;
        viewModel.LoadFrom(selected);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Bölge düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Bölge güncelleniyor...";
            // The id string is parsed here with Guid.Parse, so a malformed RegionId throws
            // FormatException, which is not caught.
            await regionDirectoryService.UpdateAsync(Guid.Parse(selected.RegionId), viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bölge güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedRegion is null)
        {
            return;
        }

        RegionRow selected = SelectedRegion;
        // A request for the state the row already has only sets a message and makes no service
        // call.
        if (selected.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu bölge zaten aktif." : "Bu bölge zaten pasif.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Bölge aktif yapılıyor..." : "Bölge pasif yapılıyor...";
            // The current user id goes with the request. It is Guid.Empty when there is no
            // session.
            await regionDirectoryService.ChangeStatusAsync(Guid.Parse(selected.RegionId), targetIsActive, CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Bölge aktif yapıldı." : "Bölge pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedRegion is null)
        {
            return;
        }

        RegionRow selected = SelectedRegion;
        RegionDeleteDialog dialog = regionDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        // The delete dialog receives only the region name for display. Confirmation is read from
        // the ShowDialog result.
        RegionDeleteViewModel viewModel = (RegionDeleteViewModel)dialog.DataContext;
        viewModel.RegionName = selected.Name;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Bölge siliniyor...";
            // After a successful delete the refresh drops the row. That also clears the selection,
            // because its id no longer matches.
            await regionDirectoryService.DeleteAsync(Guid.Parse(selected.RegionId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bölge silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void Export()
    {
        if (Regions.Count == 0)
        {
            return;
        }

        // The suggested file name includes the current local date in yyyy-MM-dd form.
        var dialog = new SaveFileDialog
        {
            Title = "Bölgeleri Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"bolgeler-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The file is overwritten rather than appended to. Encoding.UTF8 writes a byte order
            // mark, and fields are separated by semicolons.
            using var writer = new System.IO.StreamWriter(dialog.FileName, false, System.Text.Encoding.UTF8);
            writer.WriteLine("Durum;Ad;Kod;Ulke;Sehir;BolgeId");
            // Only the rows in Regions are exported, so an active search limits the file to the
            // matching regions.
            foreach (RegionRow row in Regions)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(row.StatusText),
                    CsvField(row.Name),
                    CsvField(row.Code ?? string.Empty),
                    CsvField(row.CountryName),
                    CsvField(row.ProvinceName ?? string.Empty),
                    CsvField(row.RegionId)));
            }

            StatusMessage = $"{Regions.Count} bölge dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + ex.Message;
        }
    }

    /// <summary>
    /// A field is quoted when it contains a semicolon, a quote or a line feed, and inner quotes are
    /// doubled. For example, a;"b becomes "a;""b". A lone carriage return does not trigger quoting.
    /// </summary>
    private static string CsvField(string value) =>
        value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// With no current session this returns Guid.Empty, and that value is sent to the service as
    /// the acting user.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

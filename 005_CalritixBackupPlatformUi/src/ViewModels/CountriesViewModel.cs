/*
 * Backs a country list screen by loading every country from the directory service into a private
 * master list and copying a filtered subset into the bound Countries collection. Commands drive
 * add, edit, activate/deactivate, delete, province browsing, geography sync and CSV export. Each
 * action that changes data calls the service with the current session user id and then reloads
 * through RefreshAsync, so the grid shows what the service returns. Command availability depends
 * on SelectedCountry and SearchText, which is why their setters re-raise CanExecuteChanged.
 * Service errors thrown as InvalidOperationException become StatusMessage text and are not
 * rethrown.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Countries;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class CountriesViewModel : ViewModelBase
{
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<CountryEditDialog> countryEditDialogFactory;
    private readonly Func<CountryDeleteDialog> countryDeleteDialogFactory;
    private readonly Func<ProvincesDialog> provincesDialogFactory;
    private readonly WindowThemeManager themeManager;
    private readonly IBusyOverlayService busyOverlay;
    /// <summary>
    /// Holds the unfiltered result of the last successful load. ApplyFilter rebuilds Countries from
    /// this list, and HasItems and the total in the status text come from its size rather than from
    /// the filtered count.
    /// </summary>
    private readonly List<CountryRow> allCountries = [];
    private bool hasItems;
    /// <summary>
    /// Shown until the first RefreshAsync replaces it.
    /// </summary>
    private string statusMessage = "Ülkeler henüz yüklenmedi.";
    private string searchText = string.Empty;
    private CountryRow? selectedCountry;

    public CountriesViewModel(
        ICountryDirectoryService countryDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<CountryEditDialog> countryEditDialogFactory,
        Func<CountryDeleteDialog> countryDeleteDialogFactory,
        Func<ProvincesDialog> provincesDialogFactory,
        WindowThemeManager themeManager,
        IBusyOverlayService busyOverlay)
    {
        this.countryDirectoryService = countryDirectoryService;
        this.sessionStore = sessionStore;
        this.countryEditDialogFactory = countryEditDialogFactory;
        this.countryDeleteDialogFactory = countryDeleteDialogFactory;
        this.provincesDialogFactory = provincesDialogFactory;
        this.themeManager = themeManager;
        this.busyOverlay = busyOverlay;
        // The CanExecute predicates match the rows each action needs. Edit and provinces need a
        // selection. Activate needs an inactive row and Deactivate an active one. Delete needs a
        // row whose ProvinceCount is zero. Refresh, Add and Sync are always enabled.
        RefreshCommand = new AsyncRelayCommand(ct => RefreshAsync(ct));
        AddCommand = new AsyncRelayCommand(ct => AddAsync(ct));
        EditCommand = new AsyncRelayCommand(ct => EditAsync(ct), () => SelectedCountry is not null);
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(true, ct), () => SelectedCountry is not null && !SelectedCountry.IsActive);
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(false, ct), () => SelectedCountry is not null && SelectedCountry.IsActive);
        DeleteCommand = new AsyncRelayCommand(ct => DeleteAsync(ct), () => SelectedCountry is not null && SelectedCountry.ProvinceCount == 0);
        ShowProvincesCommand = new AsyncRelayCommand(ct => ShowProvincesAsync(ct), () => SelectedCountry is not null);
        SyncCommand = new AsyncRelayCommand(ct => SyncAsync(ct));
        // Typing only re-evaluates this command. The filter is applied when the command runs or
        // when a refresh calls ApplyFilter with the current SearchText. Export is enabled only
        // while at least one filtered row is visible.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        ExportCommand = new RelayCommand(Export, () => Countries.Count > 0);
    }

    /// <summary>
    /// Holds the filtered rows bound to the view. Export writes this collection, so an export
    /// contains only the rows the current filter shows.
    /// </summary>
    public ObservableCollection<CountryRow> Countries { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand ShowProvincesCommand { get; }

    public AsyncRelayCommand SyncCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            // SetProperty returns true only when the value actually changed, so the command is
            // re-queried only on a real change.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public CountryRow? SelectedCountry
    {
        get => selectedCountry;
        set
        {
            // Activate, Deactivate and Delete read IsActive and ProvinceCount from the selected
            // row, so every change of selection must re-query all five row commands.
            if (SetProperty(ref selectedCountry, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ShowProvincesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// True whenever the master list has rows, even when the filter hides all of them.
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
    /// Also callable from outside, for example when the view loads. ConfigureAwait(true) resumes on
    /// the captured UI context, so the collection updates below run there. If the service fails,
    /// both lists keep their previous contents and only the status shows the error. Exception types
    /// other than InvalidOperationException propagate to the caller.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Ülkeler yükleniyor...";
        try
        {
            var items = await countryDirectoryService.ListAsync(false, cancellationToken).ConfigureAwait(true);
            // The list is cleared before it is refilled so that repeated refreshes do not
            // duplicate rows.
            allCountries.Clear();
            allCountries.AddRange(items);
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        // Compares the trimmed term as a case-insensitive substring of the name, the Iso2 code or
        // a non-null Iso3 code. For example, " tr " becomes "tr" and matches Iso2 "TR" as well as
        // any name containing "tr". A blank term keeps every row.
        var term = SearchText?.Trim();
        IEnumerable<CountryRow> filtered = allCountries;
        if (!string.IsNullOrWhiteSpace(term))
        {
            filtered = allCountries.Where(c =>
                c.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                || c.Iso2Code.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (c.Iso3Code is not null && c.Iso3Code.Contains(term, StringComparison.OrdinalIgnoreCase)));
        }

        // The selected row's id is saved before Clear so the same country can be reselected after
        // the rebuild. If that id is no longer among the filtered rows, SelectedCountry becomes
        // null and the row commands disable.
        var previouslySelectedId = SelectedCountry?.CountryId;
        Countries.Clear();
        foreach (var c in filtered)
        {
            Countries.Add(c);
        }

        SelectedCountry = Countries.FirstOrDefault(c => c.CountryId == previouslySelectedId);
        HasItems = allCountries.Count > 0;
        // With 10 countries loaded and 3 matching, the text reads "3 / 10" with a filtered note.
        // With all 10 visible it shows just 10. With an empty master list it shows the
        // no-countries message.
        StatusMessage = allCountries.Count == 0
            ? "Henüz ülke yok."
            : Countries.Count == allCountries.Count
                ? $"{allCountries.Count} ülke."
                : $"{Countries.Count} / {allCountries.Count} ülke (filtrelendi).";
        // Export's CanExecute reads Countries.Count, which has just changed.
        ExportCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The dialog comes from the factory, is themed, and is owned by the main window when one
    /// exists. Its DataContext must be a CountryEditViewModel, otherwise the cast throws. Any
    /// ShowDialog result other than true, including null, counts as a cancel.
    /// </summary>
    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = countryEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (CountryEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Ülke";
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ülke ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ülke oluşturuluyor...";
            // The request is built from the dialog's view model after the dialog has closed.
            await countryDirectoryService.CreateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ülke oluşturuldu.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedCountry is null)
        {
            return;
        }

        // The row is captured in a local so the id used after the modal dialog and the awaits
        // stays the one the user chose, even though the later refresh replaces SelectedCountry.
        var selected = SelectedCountry;
        var dialog = countryEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (CountryEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Ülkeyi Düzelt";
        // Pre-fills the dialog with the row's current values before it is shown.
        viewModel.LoadFrom(selected);
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ülke düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ülke güncelleniyor...";
            // CountryId is a string. Guid.Parse throws FormatException for a value that is not a
            // GUID, and the handler below does not catch that.
            await countryDirectoryService.UpdateAsync(Guid.Parse(selected.CountryId), viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ülke güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedCountry is null)
        {
            return;
        }

        var selected = SelectedCountry;
        // Repeats the CanExecute rule for direct calls. If the row is already in the target state,
        // only a status message is set and the service is not called.
        if (selected.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu ülke zaten aktif." : "Bu ülke zaten pasif.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Ülke aktif yapılıyor..." : "Ülke pasif yapılıyor...";
            await countryDirectoryService.ChangeStatusAsync(Guid.Parse(selected.CountryId), targetIsActive, CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Ülke aktif yapıldı." : "Ülke pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// This method does not recheck ProvinceCount. That rule lives only in DeleteCommand's
    /// CanExecute predicate.
    /// </summary>
    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedCountry is null)
        {
            return;
        }

        var selected = SelectedCountry;
        var dialog = countryDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (CountryDeleteViewModel)dialog.DataContext;
        // Gives the confirmation dialog the name of the country being deleted.
        viewModel.CountryName = selected.Name;
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ülke siliniyor...";
            await countryDirectoryService.DeleteAsync(Guid.Parse(selected.CountryId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ülke silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// The dialog's result is ignored. A refresh always follows its closing so changed province
    /// counts, and with them Delete's availability, are shown.
    /// </summary>
    private async Task ShowProvincesAsync(CancellationToken cancellationToken)
    {
        if (SelectedCountry is null)
        {
            return;
        }

        var selected = SelectedCountry;
        var dialog = provincesDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (ProvincesViewModel)dialog.DataContext;
        viewModel.CountryId = Guid.Parse(selected.CountryId);
        viewModel.CountryName = selected.Name;
        dialog.ShowDialog();
        await RefreshAsync(cancellationToken).ConfigureAwait(true);
    }

    /// <summary>
    /// The overlay is shown before the service call and hidden in finally. It therefore closes on
    /// success, on a handled error, and on cancellation or any other exception.
    /// </summary>
    private async Task SyncAsync(CancellationToken cancellationToken)
    {
        StatusMessage = "Senkronize ediliyor, birkaç dakika sürebilir...";
        busyOverlay.Show("Ülke/şehir/ilçe verileri senkronize ediliyor, lütfen bekleyiniz (birkaç dakika sürebilir)...");
        try
        {
            var result = await countryDirectoryService.SyncGeographyAsync(CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            // The skipped-district count is added to the message only when it is greater than
            // zero.
            StatusMessage = result.DistrictsSkippedUnknownProvince > 0
                ? $"Senkronizasyon tamamlandı: {result.CountriesAdded} ülke, {result.ProvincesAdded} şehir/il, {result.DistrictsAdded} ilçe eklendi ({result.DistrictsSkippedUnknownProvince} ilçe bilinmeyen şehir/il nedeniyle atlandı)."
                : $"Senkronizasyon tamamlandı: {result.CountriesAdded} ülke, {result.ProvincesAdded} şehir/il, {result.DistrictsAdded} ilçe eklendi.";
            // The reload runs while the overlay is still visible, because Hide comes only in
            // finally.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
        finally
        {
            busyOverlay.Hide();
        }
    }

    /// <summary>
    /// Repeats the command's guard for direct calls. The suggested file name includes the current
    /// local date in year-month-day form.
    /// </summary>
    private void Export()
    {
        if (Countries.Count == 0)
        {
            return;
        }

        var dlg = new SaveFileDialog
        {
            Title = "Ülkeleri Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"ulkeler-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };

        if (dlg.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Passing false overwrites an existing file. Encoding.UTF8 writes a byte order mark at
            // the start. The output is a semicolon-separated header row followed by one row per
            // visible country, in display order.
            using var writer = new StreamWriter(dlg.FileName, false, Encoding.UTF8);
            writer.WriteLine("Durum;Kod;Iso3;Ad;SehirIlSayisi;UlkeId");
            foreach (var c in Countries)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(c.StatusText),
                    CsvField(c.Iso2Code),
                    CsvField(c.Iso3Code ?? string.Empty),
                    CsvField(c.Name),
                    CsvField(c.ProvinceCount.ToString()),
                    CsvField(c.CountryId)));
            }

            StatusMessage = $"{Countries.Count} ülke dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + ex.Message;
        }
    }

    /// <summary>
    /// Wraps a field in double quotes when it contains a semicolon, a double quote or a line feed,
    /// and doubles any inner quotes. For example, a;b becomes "a;b", and say "hi" becomes "say
    /// ""hi""". Other values are returned unchanged.
    /// </summary>
    private static string CsvField(string value)
    {
        if (value.Contains(';') || value.Contains('"') || value.Contains('\n'))
        {
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        }

        return value;
    }

    /// <summary>
    /// Falls back to Guid.Empty when there is no current session. The result is passed to every
    /// service call that changes data.
    /// </summary>
    private Guid CurrentPlatformUserId()
    {
        return sessionStore.Current?.UserId ?? Guid.Empty;
    }
}

/*
 * Backs a WPF currency screen. The full list from ICurrencyDirectoryService is held in
 * allCurrencies, and ApplyFilter copies the rows that match SearchText into the bound Currencies
 * collection, then restores the previous selection by id. Add, edit and delete open a modal dialog
 * first; status changes go straight to the service. Each of these calls the service with the
 * session user id, then reloads through RefreshAsync instead of patching rows locally. A service
 * failure that arrives as an InvalidOperationException becomes StatusMessage text, and command
 * enablement follows SelectedCurrency, SearchText and the row count.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Currencies;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Back-office currency directory: browse currencies, add a new one, edit an
/// existing one's metadata, toggle active/inactive and delete.
/// </summary>
public sealed class CurrenciesViewModel : ViewModelBase
{
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<CurrencyEditDialog> currencyEditDialogFactory;
    private readonly Func<CurrencyDeleteDialog> currencyDeleteDialogFactory;
    private readonly WindowThemeManager themeManager;
    private readonly IBusyOverlayService busyOverlay;
    /// <summary>
    /// Unfiltered copy of the last successful ListAsync result; Currencies is rebuilt from it.
    /// HasItems and the total in the status text are based on this list, so HasItems stays true
    /// when a search hides every row.
    /// </summary>
    private readonly List<CurrencyRow> allCurrencies = new();

    private bool hasItems;
    private CurrencyRow? selectedCurrency;
    private string statusMessage = "Dövizler henüz yüklenmedi.";
    private string searchText = string.Empty;

    public CurrenciesViewModel(
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<CurrencyEditDialog> currencyEditDialogFactory,
        Func<CurrencyDeleteDialog> currencyDeleteDialogFactory,
        WindowThemeManager themeManager,
        IBusyOverlayService busyOverlay)
    {
        this.currencyDirectoryService = currencyDirectoryService;
        this.sessionStore = sessionStore;
        this.currencyEditDialogFactory = currencyEditDialogFactory;
        this.currencyDeleteDialogFactory = currencyDeleteDialogFactory;
        this.themeManager = themeManager;
        this.busyOverlay = busyOverlay;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedCurrency is not null);
        // Activate is enabled only for a selected inactive row and Deactivate only for a selected
        // active one, so at most one of the two is enabled at a time.
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(targetIsActive: true, ct), () => SelectedCurrency is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(targetIsActive: false, ct), () => SelectedCurrency is { IsActive: true });
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedCurrency is not null);
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // Enablement depends on the filtered Currencies count, which is why ApplyFilter raises
        // this command's CanExecuteChanged after repopulating.
        ExportCommand = new RelayCommand(Export, () => Currencies.Count > 0);
    }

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
            // Typing does not filter by itself; rows change only when SearchCommand runs or a
            // refresh calls ApplyFilter. Here only the Search button's enablement is re-evaluated.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public ObservableCollection<CurrencyRow> Currencies { get; } = new();

    public CurrencyRow? SelectedCurrency
    {
        get => selectedCurrency;
        set
        {
            // These four commands read SelectedCurrency in their CanExecute predicates. Because
            // ApplyFilter assigns this property, every reload also updates their enablement.
            if (SetProperty(ref selectedCurrency, value))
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
        StatusMessage = "Dövizler yükleniyor...";

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the bound collection and
            // properties below need. Inactive currencies are listed too, so one switched to
            // inactive can be activated again.
            var currencies = await currencyDirectoryService.ListAsync(onlyActive: false, cancellationToken)
                .ConfigureAwait(true);

            // The cached list is replaced only after ListAsync succeeds. On an
            // InvalidOperationException the previous rows stay on screen and only the status text
            // changes.
            allCurrencies.Clear();
            allCurrencies.AddRange(currencies);
            ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // The term is trimmed and matched case-insensitively against Code, Name and Symbol, so "
        // usd " becomes "usd" and matches a Code of "USD". A blank term shows every row.
        var term = SearchText?.Trim();
        IEnumerable<CurrencyRow> filtered = allCurrencies;

        if (!string.IsNullOrWhiteSpace(term))
        {
            filtered = allCurrencies.Where(c =>
                c.Code.Contains(term, StringComparison.OrdinalIgnoreCase)
                || c.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                || c.Symbol.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // The id is read before the rows are replaced. Matching on CurrencyId rather than on the
        // row object reselects the same currency after a reload; if it was filtered out or
        // deleted, FirstOrDefault yields null and the selection clears.
        var previouslySelectedId = SelectedCurrency?.CurrencyId;
        Currencies.Clear();
        foreach (var currency in filtered)
        {
            Currencies.Add(currency);
        }

        SelectedCurrency = Currencies.FirstOrDefault(c => c.CurrencyId == previouslySelectedId);
        HasItems = allCurrencies.Count > 0;
        // With 10 currencies of which 3 match, the text reads "3 / 10 döviz (filtrelendi)."; if
        // all 10 match it reads "10 döviz."; with none loaded the empty-list message is shown.
        StatusMessage = allCurrencies.Count == 0
            ? "Henüz döviz yok."
            : Currencies.Count == allCurrencies.Count
                ? $"{allCurrencies.Count} döviz."
                : $"{Currencies.Count} / {allCurrencies.Count} döviz (filtrelendi).";
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = currencyEditDialogFactory();
        // Theme and Owner are set before ShowDialog so the modal window opens over the main window
        // with the current theme. Owner is null when there is no running Application.
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        // The dialog's DataContext must be a CurrencyEditViewModel, or this cast throws. Code is
        // editable only when creating, not when editing.
        var viewModel = (CurrencyEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Döviz";
        viewModel.IsCodeEditable = true;

        var result = dialog.ShowDialog();
        // Anything other than true, including a null result from closing the window, counts as a
        // cancel.
        if (result != true)
        {
            StatusMessage = "Döviz ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Döviz oluşturuluyor...";
            await currencyDirectoryService.CreateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Döviz oluşturuldu.";
            // RefreshAsync catches its own InvalidOperationException, so a reload failure after a
            // successful create replaces the "created" text with the error instead of reaching the
            // catch below.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedCurrency is null)
        {
            return;
        }

        // The row is captured before the modal dialog so the update targets the currency that was
        // opened even if the selection changes. Guid.Parse throws FormatException for a CurrencyId
        // that is not a GUID, and that exception is not caught here.
        var row = SelectedCurrency;
        var dialog = currencyEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var viewModel = (CurrencyEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Dövizi Düzelt";
        viewModel.IsCodeEditable = false;
        viewModel.LoadFrom(row);

        var result = dialog.ShowDialog();
        if (result != true)
        {
            StatusMessage = "Döviz düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Döviz güncelleniyor...";
            await currencyDirectoryService.UpdateAsync(Guid.Parse(row.CurrencyId), viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Döviz güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedCurrency is null)
        {
            return;
        }

        var row = SelectedCurrency;
        // Repeats the CanExecute rule so that a direct call on an already matching row reports
        // that state instead of calling the service.
        if (row.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu döviz zaten aktif." : "Bu döviz zaten pasif.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Döviz aktif yapılıyor..." : "Döviz pasif yapılıyor...";
            await currencyDirectoryService.ChangeStatusAsync(Guid.Parse(row.CurrencyId), targetIsActive, CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Döviz aktif yapıldı." : "Döviz pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedCurrency is null)
        {
            return;
        }

        var row = SelectedCurrency;
        var dialog = currencyDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        ((CurrencyDeleteViewModel)dialog.DataContext).CurrencyName = row.Name;

        var result = dialog.ShowDialog();
        if (result != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Döviz siliniyor...";
            await currencyDirectoryService.DeleteAsync(Guid.Parse(row.CurrencyId), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Döviz silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task SeedDefaultsAsync(CancellationToken cancellationToken)
    {
        StatusMessage = "Varsayılan dövizler ekleniyor...";
        // The overlay is hidden in finally, so it is removed on success, on a handled
        // InvalidOperationException and on any other exception that propagates.
        busyOverlay.Show("Varsayılan dövizler ekleniyor, lütfen bekleyiniz...");
        try
        {
            var result = await currencyDirectoryService.SeedDefaultsAsync(CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            // AddedCount 2 with SkippedExistingCodes USD and EUR gives "2 varsayılan döviz eklendi
            // (USD, EUR zaten tanımlıydı)."; an AddedCount of 0 or less gives the fixed message
            // whatever codes were skipped.
            StatusMessage = result.AddedCount <= 0
                ? "Tüm varsayılan dövizler (TRY/USD/EUR/GBP) zaten tanımlı, eklenecek yeni bir şey yok."
                : $"{result.AddedCount} varsayılan döviz eklendi"
                  + (result.SkippedExistingCodes.Count > 0
                      ? $" ({string.Join(", ", result.SkippedExistingCodes)} zaten tanımlıydı)"
                      : string.Empty)
                  + '.';
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
        finally
        {
            busyOverlay.Hide();
        }
    }

    private void Export()
    {
        if (Currencies.Count == 0)
        {
            return;
        }

        // The suggested file name carries the current local date in yyyy-MM-dd form.
        var dialog = new SaveFileDialog
        {
            Title = "Dövizleri Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"dovizler-{DateTimeOffset.Now:yyyy-MM-dd}.csv"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Encoding.UTF8 writes a byte order mark first, and append false overwrites an
            // existing file. Only the rows currently in Currencies are written, so an active
            // search limits the export.
            using var writer = new StreamWriter(dialog.FileName, append: false, Encoding.UTF8);
            writer.WriteLine("Durum;Kod;Ad;Sembol;GuncelKur;KurKaynagi;KurTarihi");

            foreach (var c in Currencies)
            {
                // Fields are separated by semicolons to match the header line, and each value
                // passes through CsvField.
                writer.WriteLine(string.Join(';', new[]
                {
                    CsvField(c.StatusText),
                    CsvField(c.Code),
                    CsvField(c.Name),
                    CsvField(c.Symbol),
                    CsvField(c.RateDisplay),
                    CsvField(c.RateSourceDisplay),
                    CsvField(c.RateUpdatedDisplay)
                }));
            }

            StatusMessage = $"{Currencies.Count} döviz dışa aktarıldı.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + exception.Message;
        }
    }

    /// <summary>
    /// A value containing a semicolon, a double quote or a newline is wrapped in quotes with inner
    /// quotes doubled, so He said "hi" becomes "He said ""hi""". Other values are written
    /// unchanged.
    /// </summary>
    private static string CsvField(string value) =>
        value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// Falls back to Guid.Empty when there is no current session, and that value is passed to the
    /// service unchanged.
    /// </summary>
    private Guid CurrentPlatformUserId() =>
        sessionStore.Current?.UserId ?? Guid.Empty;
}

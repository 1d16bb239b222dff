/*
 * Backs the exchange-rate history page. It keeps a sorted copy of all currencies, builds the
 * currency filter options from it, and asks the currency directory service for rates that match
 * the chosen currency and local date range. InitializeAsync has to run first on page entry,
 * because both the add dialog and the filter options are fed from the currency list it fills. Add,
 * edit, delete and sync each drive a dialog or the busy overlay, call the service with the current
 * session's user id, then reload through RefreshAsync so the grid and status show the result.
 * Service failures that surface as InvalidOperationException become the status text.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Currencies;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Döviz kuru geçmişi: döviz ve tarih aralığı filtresiyle listeler, elle kur ekler, bir kurun
/// tutarını düzeltir, kuru siler ve TCMB kurlarını senkronize eder. Sayfa açılırken
/// <see cref="InitializeAsync"/> önce döviz filtresini, sonra kurları yükler.
/// </summary>
public sealed class CurrencyExchangeRatesViewModel : ViewModelBase
{
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// The add, edit and delete flows each call their factory once per run and cast the new
    /// dialog's DataContext to the matching view model.
    /// </summary>
    private readonly Func<CurrencyExchangeRateEditDialog> rateEditDialogFactory;
    private readonly Func<CurrencyExchangeRateAmountEditDialog> rateAmountEditDialogFactory;
    private readonly Func<CurrencyExchangeRateDeleteDialog> rateDeleteDialogFactory;
    private readonly WindowThemeManager themeManager;
    private readonly IBusyOverlayService busyOverlay;
    /// <summary>
    /// Sorted by code with ordinal comparison and includes inactive currencies. Only
    /// InitializeAsync fills it, so until then it is empty and the add dialog would offer no
    /// currency.
    /// </summary>
    private readonly List<CurrencyRow> currencies = new();

    /// <summary>
    /// RefreshAsync sends a null currency id whenever the selected option carries no currency.
    /// </summary>
    private CurrencyFilterOption selectedCurrencyFilter = CurrencyFilterOption.All;
    /// <summary>
    /// A null bound leaves the range open on that side, and only the date part of a set value is
    /// used.
    /// </summary>
    private DateTime? fromDate;
    private DateTime? toDate;
    private CurrencyExchangeRateRow? selectedRate;
    private bool hasItems;
    private string statusMessage = "Döviz kurları henüz yüklenmedi.";

    public CurrencyExchangeRatesViewModel(
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<CurrencyExchangeRateEditDialog> rateEditDialogFactory,
        Func<CurrencyExchangeRateAmountEditDialog> rateAmountEditDialogFactory,
        Func<CurrencyExchangeRateDeleteDialog> rateDeleteDialogFactory,
        WindowThemeManager themeManager,
        IBusyOverlayService busyOverlay)
    {
        this.currencyDirectoryService = currencyDirectoryService;
        this.sessionStore = sessionStore;
        this.rateEditDialogFactory = rateEditDialogFactory;
        this.rateAmountEditDialogFactory = rateAmountEditDialogFactory;
        this.rateDeleteDialogFactory = rateDeleteDialogFactory;
        this.themeManager = themeManager;
        this.busyOverlay = busyOverlay;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        // Edit and delete start disabled. The SelectedRate setter re-raises CanExecuteChanged for
        // both.
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedRate is not null);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedRate is not null);
        SyncCommand = new AsyncRelayCommand(SyncAsync);
        // Seeds the option list so the combo box has an entry before InitializeAsync rebuilds it.
        CurrencyFilterOptions.Add(CurrencyFilterOption.All);
    }

    public ObservableCollection<CurrencyExchangeRateRow> Rates { get; } = new();

    /// <summary>"Tümü" followed by one option per currency.</summary>
    public ObservableCollection<CurrencyFilterOption> CurrencyFilterOptions { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand SyncCommand { get; }

    /// <summary>
    /// Changing a filter does not reload by itself; the list is reloaded by the refresh command.
    /// </summary>
    public CurrencyFilterOption SelectedCurrencyFilter
    {
        get => selectedCurrencyFilter;
        // A ComboBox briefly pushes null while its items are replaced; that falls back to "Tümü".
        set => SetProperty(ref selectedCurrencyFilter, value ?? CurrencyFilterOption.All);
    }

    /// <summary>Local date; the whole day is included.</summary>
    public DateTime? FromDate
    {
        get => fromDate;
        set => SetProperty(ref fromDate, value);
    }

    /// <summary>Local date; the whole day is included.</summary>
    public DateTime? ToDate
    {
        get => toDate;
        set => SetProperty(ref toDate, value);
    }

    public CurrencyExchangeRateRow? SelectedRate
    {
        get => selectedRate;
        set
        {
            // Edit and Delete re-check their SelectedRate guard only when the stored value
            // actually changes.
            if (SetProperty(ref selectedRate, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Set from the grid count after each successful load. A failed load or a rejected date range
    /// leaves it as it was.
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
    /// Page entry: reloads the currency list for the filter and the add dialog (a currency added
    /// meanwhile appears), keeps the chosen filter when its currency still exists, then loads the
    /// rates.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            // onlyActive: false keeps inactive currencies so their history can still be filtered.
            // AddAsync later narrows the list to active ones.
            IReadOnlyList<CurrencyRow> items = await currencyDirectoryService.ListAsync(onlyActive: false).ConfigureAwait(true);
            currencies.Clear();
            // The ordinal sort by code gives the same culture-independent order to both the filter
            // list and the add dialog.
            currencies.AddRange(items.OrderBy(c => c.Code, StringComparer.Ordinal));

            // Read before Clear, because clearing the bound options can reset the selection
            // through the setter.
            string? previousCurrencyId = SelectedCurrencyFilter.Currency?.CurrencyId;
            CurrencyFilterOptions.Clear();
            CurrencyFilterOptions.Add(CurrencyFilterOption.All);
            foreach (CurrencyRow currency in currencies)
            {
                CurrencyFilterOptions.Add(CurrencyFilterOption.For(currency));
            }

            // For example, if USD was selected and is still listed, its new option is selected
            // again. If USD is gone, nothing matches and the filter falls back to All.
            SelectedCurrencyFilter = CurrencyFilterOptions.FirstOrDefault(o => o.Currency?.CurrencyId == previousCurrencyId)
                ?? CurrencyFilterOption.All;
        }
        catch (InvalidOperationException exception)
        {
            // When the currency load fails, the rates are not reloaded at all.
            StatusMessage = exception.Message;
            return;
        }

        // Runs only after the options and selection are settled, so the first load uses the kept
        // filter.
        await RefreshAsync().ConfigureAwait(true);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // Only dates are compared. From 5 March 14:00 to 5 March 09:00 passes, because both fall
        // on the same day. A rejected range leaves the list untouched.
        if (FromDate is { } from && ToDate is { } to && from.Date > to.Date)
        {
            StatusMessage = "Başlangıç tarihi bitiş tarihinden sonra olamaz.";
            return;
        }

        StatusMessage = "Döviz kurları yükleniyor...";
        try
        {
            // Guid.Parse turns the option's string id into the Guid the service expects.
            Guid? currencyId = SelectedCurrencyFilter.Currency is { } currency ? Guid.Parse(currency.CurrencyId) : null;
            // The dates are local days: from the start of the first day to the last tick of the
            // last day, each with the local offset of that day.
            DateTimeOffset? fromUtc = FromDate is { } fromDay ? StartOfLocalDay(fromDay.Date) : null;
            // For example, ToDate 10 March becomes 11 March 00:00 local minus one tick, so every
            // moment of 10 March is inside the range.
            DateTimeOffset? toUtc = ToDate is { } toDay ? StartOfLocalDay(toDay.Date.AddDays(1)).AddTicks(-1) : null;

            IReadOnlyList<CurrencyExchangeRateRow> rows = await currencyDirectoryService
                .ListExchangeRatesAsync(currencyId, fromUtc, toUtc, cancellationToken: cancellationToken)
                .ConfigureAwait(true);

            // The id is taken before Clear, since clearing can make the grid reset the selection.
            string? previouslySelectedId = SelectedRate?.ExchangeRateId;
            Rates.Clear();
            foreach (CurrencyExchangeRateRow row in rows)
            {
                Rates.Add(row);
            }

            // If the previously selected rate is gone, this yields null, and the setter then
            // disables Edit and Delete.
            SelectedRate = Rates.FirstOrDefault(r => r.ExchangeRateId == previouslySelectedId);
            HasItems = Rates.Count > 0;
            // For example, 3 rows give the text 3 kur kaydı.
            StatusMessage = Rates.Count == 0 ? "Bu filtreye uyan kur kaydı yok." : $"{Rates.Count} kur kaydı.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        CurrencyExchangeRateEditDialog dialog = rateEditDialogFactory();
        // The theme and owner are set before ShowDialog so the modal opens in the current theme
        // over the main window. Owner is null when there is no current Application.
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        // The cast expects the factory to set this view model as DataContext. Any other type
        // throws InvalidCastException.
        var viewModel = (CurrencyExchangeRateEditViewModel)dialog.DataContext;
        // Only active currencies can get a new rate; the filtered currency is preselected.
        foreach (CurrencyRow currency in currencies.Where(c => c.IsActive))
        {
            viewModel.AvailableCurrencies.Add(currency);
        }

        // When the filter has no currency, or its currency is inactive and so not offered, nothing
        // matches and SelectedCurrency is null.
        viewModel.SelectedCurrency = viewModel.AvailableCurrencies
            .FirstOrDefault(c => c.CurrencyId == SelectedCurrencyFilter.Currency?.CurrencyId);

        // ShowDialog returns bool?. Only true continues, so cancelling and closing the window both
        // count as cancel.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Kur ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kur kaydediliyor...";
            // ToRequest reads the dialog's fields after it closed with true.
            await currencyDirectoryService.CreateExchangeRateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Kur kaydedildi.";
            // The reload sets its own count message, which replaces the saved text once loading
            // finishes.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Only the amount can change; the currency, date and source of a rate stay as they are.
    /// </summary>
    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedRate is null)
        {
            return;
        }

        // Captured so the update targets this row even if the selection changes while the dialog
        // is open.
        CurrencyExchangeRateRow row = SelectedRate;
        CurrencyExchangeRateAmountEditDialog dialog = rateAmountEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var viewModel = (CurrencyExchangeRateAmountEditViewModel)dialog.DataContext;
        viewModel.CurrencyCode = row.CurrencyCode;
        viewModel.SourceDisplay = row.SourceDisplay;
        viewModel.AsOfDisplay = row.AsOfDisplay;
        // The dialog edits a double, so the decimal rate is converted here and converted back to
        // decimal on save.
        viewModel.RateValue = (double)row.RateToTry;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Kur düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kur güncelleniyor...";
            // If RateValue were null, .Value would throw InvalidOperationException inside this
            // try, and the catch would show its message.
            await currencyDirectoryService.UpdateExchangeRateAsync(
                    Guid.Parse(row.ExchangeRateId), (decimal)viewModel.RateValue!.Value, CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Kur güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedRate is null)
        {
            return;
        }

        CurrencyExchangeRateRow row = SelectedRate;
        CurrencyExchangeRateDeleteDialog dialog = rateDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var viewModel = (CurrencyExchangeRateDeleteViewModel)dialog.DataContext;
        // Only the code and date go to the confirmation dialog. The id stays in the captured row.
        viewModel.CurrencyCode = row.CurrencyCode;
        viewModel.AsOfDisplay = row.AsOfDisplay;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kur siliniyor...";
            await currencyDirectoryService.DeleteExchangeRateAsync(Guid.Parse(row.ExchangeRateId), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Kur silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Fetches the TCMB rates of the automatic currencies; the service picks the bulletin date.
    /// </summary>
    private async Task SyncAsync(CancellationToken cancellationToken)
    {
        StatusMessage = "TCMB kurları alınıyor...";
        // Shown before the service call and hidden in finally, so the overlay closes on success,
        // on a handled error and on any other exception.
        busyOverlay.Show("TCMB kurları alınıyor, lütfen bekleyiniz...");
        try
        {
            // The result carries the number of updated rates and the automatic currency codes
            // missing from the bulletin.
            CurrencySyncResult result = await currencyDirectoryService.SyncRatesAsync(CurrentPlatformUserId(), cancellationToken: cancellationToken)
                .ConfigureAwait(true);
            // If this reload fails, its error text is overwritten by the sync result below. For
            // example, 4 updated with CHF and SEK unmatched gives a message naming 4 rates and
            // listing CHF, SEK as not found in the TCMB bulletin.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            // Set after the reload, whose own count message would otherwise replace the result.
            StatusMessage = result.UnmatchedAutomaticCodes.Count > 0
                ? $"Senkronizasyon tamamlandı: {result.UpdatedCount} kur güncellendi ({string.Join(", ", result.UnmatchedAutomaticCodes)} TCMB bülteninde bulunamadı)."
                : $"Senkronizasyon tamamlandı: {result.UpdatedCount} kur güncellendi.";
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

    /// <summary>
    /// Builds midnight of the given day with the local zone's offset for that day. The
    /// DateTimeOffset constructor rejects a Utc-kind DateTime with a nonzero offset, so day is
    /// expected to be Unspecified or Local.
    /// </summary>
    private static DateTimeOffset StartOfLocalDay(DateTime day) =>
        new(day, TimeZoneInfo.Local.GetUtcOffset(day));

    /// <summary>
    /// With no current session, Guid.Empty is sent as the acting user id.
    /// </summary>
    private Guid CurrentPlatformUserId() =>
        sessionStore.Current?.UserId ?? Guid.Empty;
}

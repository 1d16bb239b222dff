/*
 * Keeps an in-memory copy of the blacklist loaded from the directory service and shows a
 * search-filtered subset of it in Entries, which the screen binds to. RefreshAsync replaces the
 * copy and then calls ApplyFilter, which rebuilds Entries, restores the selection by id, sets the
 * status text and re-evaluates the export command. The add and delete flows each open a themed
 * modal dialog owned by the main window. After the dialog closes with true, they read its view
 * model, call the service with the session user's id and reload. Service failures raised as
 * InvalidOperationException end up in StatusMessage instead of propagating.
 */
using System.Collections.ObjectModel;
using System.Text;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Blacklist;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Kara liste ekranı: aktivasyon taleplerinde engellenen VKN/TC, e-posta, telefon ve makine
/// kayıtları. Kayıt eklenir, gerekçe yazılarak kaldırılır ve kayıt geçmişi ayrı pencerede izlenir.
/// </summary>
public sealed class BlacklistViewModel : ViewModelBase
{
    /// <summary>
    /// Lists, creates and deletes entries; every call here passes on the cancellation token given
    /// to the command.
    /// </summary>
    private readonly IBlacklistDirectoryService blacklistDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// A new dialog comes from a factory on every use, since a WPF window that has been closed
    /// cannot be shown again.
    /// </summary>
    private readonly Func<BlacklistAddDialog> addDialogFactory;
    private readonly Func<BlacklistDeleteDialog> deleteDialogFactory;
    private readonly Func<BlacklistActivityDialog> activityDialogFactory;
    /// <summary>
    /// Applies the current theme to each dialog before it is shown.
    /// </summary>
    private readonly WindowThemeManager themeManager;

    /// <summary>
    /// Unfiltered copy of the last load; Entries is the filtered view of it.
    /// </summary>
    private readonly List<BlacklistedIdentityRow> allEntries = [];
    /// <summary>
    /// True when the last successful load returned any entries, whatever the search filter hides.
    /// </summary>
    private bool hasItems;
    /// <summary>
    /// Initial text until the first load; afterwards every operation writes its progress, outcome
    /// or error here.
    /// </summary>
    private string statusMessage = "Kara liste henüz yüklenmedi.";
    private string searchText = string.Empty;
    private BlacklistedIdentityRow? selectedEntry;

    public BlacklistViewModel(
        IBlacklistDirectoryService blacklistDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<BlacklistAddDialog> addDialogFactory,
        Func<BlacklistDeleteDialog> deleteDialogFactory,
        Func<BlacklistActivityDialog> activityDialogFactory,
        WindowThemeManager themeManager)
    {
        this.blacklistDirectoryService = blacklistDirectoryService;
        this.sessionStore = sessionStore;
        this.addDialogFactory = addDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.activityDialogFactory = activityDialogFactory;
        this.themeManager = themeManager;

        // A command's second delegate is its CanExecute; the property setters and ApplyFilter call
        // RaiseCanExecuteChanged so the buttons follow the selection, the search text and the
        // entry count.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedEntry is not null);
        ActivityCommand = new RelayCommand(ShowActivity);
        // Search is off for blank text, yet ApplyFilter reads whatever SearchText holds, so every
        // reload keeps the current filter.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        ExportCommand = new RelayCommand(Export, () => Entries.Count > 0);
    }

    public ObservableCollection<BlacklistedIdentityRow> Entries { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    /// <summary>
    /// Kara liste kayıt geçmişi penceresini açar.
    /// </summary>
    public RelayCommand ActivityCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            // Re-evaluates the search button as the text turns blank or non-blank.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public BlacklistedIdentityRow? SelectedEntry
    {
        get => selectedEntry;
        set
        {
            // Delete is available only while a row is selected, so its state is re-evaluated on
            // each change.
            if (SetProperty(ref selectedEntry, value))
            {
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

    /// <summary>
    /// The list is replaced only after a successful load; on InvalidOperationException the previous
    /// rows stay on screen and only the status shows the error.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kara liste yükleniyor...";
        try
        {
            // ConfigureAwait(true) keeps the bound collection updates on the UI thread.
            IReadOnlyList<BlacklistedIdentityRow> items = await blacklistDirectoryService
                .ListAsync(cancellationToken)
                .ConfigureAwait(true);
            allEntries.Clear();
            allEntries.AddRange(items);
            // The current search text is applied to the fresh copy, so a reload keeps the user's
            // filter.
            ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // The term is trimmed, so surrounding spaces take no part in the match, and a blank term
        // shows every entry.
        string? term = SearchText?.Trim();
        IEnumerable<BlacklistedIdentityRow> filtered = allEntries;
        if (!string.IsNullOrWhiteSpace(term))
        {
            // A row matches when its value, kind label or reason contains the term ignoring case;
            // for example, the term "ABC" matches the value "abc-123".
            filtered = allEntries.Where(e =>
                e.Value.Contains(term, StringComparison.OrdinalIgnoreCase)
                || e.KindDisplay.Contains(term, StringComparison.OrdinalIgnoreCase)
                || e.Reason.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Rows from a reload are new instances, so the selection is found again by id.
        string? previouslySelectedId = SelectedEntry?.BlacklistedIdentityId;
        // Entries is refilled in place because the property is read-only and the view stays bound
        // to this one collection.
        Entries.Clear();
        foreach (BlacklistedIdentityRow entry in filtered)
        {
            Entries.Add(entry);
        }

        // If the previously selected id is not among the filtered rows, the selection becomes
        // null, and the setter then disables delete.
        SelectedEntry = Entries.FirstOrDefault(e => e.BlacklistedIdentityId == previouslySelectedId);
        HasItems = allEntries.Count > 0;
        // Worked example: with 10 loaded and 3 matching, the text is "3 / 10 kayıt
        // (filtrelendi)."; with all 10 matching it is "10 kayıt."; an empty load gives the
        // no-entries text whatever the filter.
        StatusMessage = allEntries.Count == 0
            ? "Kara listede kayıt yok."
            : Entries.Count == allEntries.Count
                ? $"{allEntries.Count} kayıt."
                : $"{Entries.Count} / {allEntries.Count} kayıt (filtrelendi).";
        // Export's CanExecute depends on Entries.Count, which has just changed.
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        BlacklistAddDialog dialog = addDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // The owner is the main window while an Application is running; otherwise it is null and
        // the dialog has no owner.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        // The cast expects the dialog's DataContext to be a BlacklistAddViewModel, whose values
        // are read once the dialog returns true.
        var viewModel = (BlacklistAddViewModel)dialog.DataContext;

        // ShowDialog yields false or null when the dialog is closed without confirming; only true
        // goes on to the service.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kayıt kara listeye ekleniyor...";
            await blacklistDirectoryService
                .CreateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Kayıt kara listeye eklendi.";
            // The reload replaces the success text with the count text, or with the error message
            // if the load fails.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedEntry is null)
        {
            return;
        }

        // Captured before the dialog, so a selection change cannot retarget the removal.
        BlacklistedIdentityRow entry = SelectedEntry;
        BlacklistDeleteDialog dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (BlacklistDeleteViewModel)dialog.DataContext;
        // Tells the dialog which entry is being removed, formatted as "kind: value".
        viewModel.EntryDisplay = $"{entry.KindDisplay}: {entry.Value}";

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kayıt kara listeden çıkarılıyor...";
            // The row id is stored as a string and parsed into a Guid here; the reason typed in
            // the dialog travels with the request.
            await blacklistDirectoryService
                .DeleteAsync(Guid.Parse(entry.BlacklistedIdentityId), CurrentPlatformUserId(), viewModel.Reason, cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Kayıt kara listeden çıkarıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// The activity dialog loads its own entries when it is built.
    /// </summary>
    private void ShowActivity()
    {
        BlacklistActivityDialog dialog = activityDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        // Blocks until the history window closes, and its result is not used.
        dialog.ShowDialog();
    }

    private void Export()
    {
        // Guards a direct call with nothing shown; from the button, CanExecute already blocks this
        // case.
        if (Entries.Count == 0)
        {
            return;
        }

        // The suggested file name carries the local date in yyyy-MM-dd form.
        var dialog = new SaveFileDialog
        {
            Title = "Kara Listeyi Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"kara-liste-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Overwrites the file; Encoding.UTF8 writes a byte order mark for spreadsheet tools.
            using var writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8);
            // The semicolon separates fields in the header and in every row; only the rows
            // currently in Entries are written, so an active filter limits the export.
            writer.WriteLine("Tur;Deger;Gerekce;Eklenme;KayitId");
            foreach (BlacklistedIdentityRow entry in Entries)
            {
                // Each field goes through CsvField; for example, the value a;"b" is written as
                // "a;""b""" so the separator and quotes inside it survive.
                writer.WriteLine(string.Join(';',
                    CsvField(entry.KindDisplay),
                    CsvField(entry.Value),
                    CsvField(entry.Reason),
                    CsvField(entry.CreatedAtUtc.LocalDateTime.ToString("dd.MM.yyyy HH:mm")),
                    CsvField(entry.BlacklistedIdentityId)));
            }

            StatusMessage = $"{Entries.Count} kayıt dışa aktarıldı.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only I/O and permission errors are turned into a status message here.
            StatusMessage = "Dışa aktarma başarısız: " + exception.Message;
        }
    }

    /// <summary>
    /// A field with ';', '"' or a newline is quoted, with inner quotes doubled.
    /// </summary>
    private static string CsvField(string value) =>
        value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// The acting user comes from the current session; when there is no session, Guid.Empty is
    /// passed on.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

/*
 * Loads all blacklist activity records once, resolves who made each change to a readable name, and
 * shows a filtered, newest-first copy in Entries. Changing the action, date or search filter
 * re-runs ApplyFilter on the cached _allEntries list without calling the services; only
 * RefreshAsync reloads it. ApplyFilter also updates the status text and whether Export is enabled.
 * Export writes the currently visible rows to a semicolon-separated CSV file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calritix.Platform.Common.Mvvm;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.Blacklist;

/// <summary>
/// Kara liste aktivitesi dialogunun ViewModel'i — list-report pattern: tüm kayıtlar bir kez
/// yüklenir, arama (detay + işlemi yapan) ve tarih aralığı filtreleri uygulanan kopya
/// gösterilir.
/// </summary>
public sealed class BlacklistActivityViewModel : ViewModelBase
{
    private readonly IBlacklistDirectoryService _blacklistDirectoryService;
    private readonly IPlatformUserDirectoryService _platformUserDirectoryService;
    private string? _searchText;
    private BlacklistActivityActionFilterOption _selectedActionFilter;
    private DateTime? _filterFromDate;
    private DateTime? _filterToDate;
    /// <summary>
    /// Shown until the first load finishes; ApplyFilter replaces it afterwards.
    /// </summary>
    private string? _statusMessage = "Kara liste aktivitesi henüz yüklenmedi.";
    /// <summary>
    /// Unfiltered cache from the last refresh. Entries is always rebuilt from it, and it is reset
    /// to empty when a load fails.
    /// </summary>
    private List<BlacklistActivityRow> _allEntries = new();

    public BlacklistActivityViewModel(
        IBlacklistDirectoryService blacklistDirectoryService,
        IPlatformUserDirectoryService platformUserDirectoryService)
    {
        _blacklistDirectoryService = blacklistDirectoryService;
        _platformUserDirectoryService = platformUserDirectoryService;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        ClearFiltersCommand = new RelayCommand(ClearFilters);
        // Export is enabled only while some row is visible; ApplyFilter raises
        // RaiseCanExecuteChanged so the button follows the filtered count.
        ExportCommand = new RelayCommand(Export, () => Entries.Count > 0);
        // Starts on the first option, whose null Value means no action filter; the option list is
        // already initialized here because property initializers run before the constructor body.
        _selectedActionFilter = ActionFilterOptions[0];
    }

    public ObservableCollection<BlacklistActivityRow> Entries { get; } = new();

    /// <summary>
    /// Values are compared ordinally with each row's Action, so they must match the service's
    /// action strings exactly, including case.
    /// </summary>
    public IReadOnlyList<BlacklistActivityActionFilterOption> ActionFilterOptions { get; } =
    [
        new(null, "Tümü"),
        new("Created", "Ekleme"),
        new("Deleted", "Çıkarma"),
    ];

    public BlacklistActivityActionFilterOption SelectedActionFilter
    {
        get => _selectedActionFilter;
        set
        {
            // Each filter setter re-filters only when the value actually changed.
            if (SetProperty(ref _selectedActionFilter, value))
            {
                ApplyFilter();
            }
        }
    }

    public string? SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                ApplyFilter();
            }
        }
    }

    public DateTime? FilterFromDate
    {
        get => _filterFromDate;
        set
        {
            if (SetProperty(ref _filterFromDate, value))
            {
                ApplyFilter();
            }
        }
    }

    public DateTime? FilterToDate
    {
        get => _filterToDate;
        set
        {
            if (SetProperty(ref _filterToDate, value))
            {
                ApplyFilter();
            }
        }
    }

    public AsyncRelayCommand RefreshCommand { get; }

    public RelayCommand ClearFiltersCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string? StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kara liste aktivitesi yükleniyor...";
        try
        {
            // ConfigureAwait(true) resumes on the calling UI context, so _allEntries and the bound
            // Entries collection are updated on that thread.
            var users = await _platformUserDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            // Maps each user id to its display name, falling back to the email address when the
            // name is blank; ToDictionary requires every UserId to be unique.
            var displayByUserId = users.ToDictionary(u => u.UserId, u => string.IsNullOrWhiteSpace(u.DisplayName) ? u.EmailAddress : u.DisplayName);
            var entries = await _blacklistDirectoryService.ListActivityAsync(cancellationToken).ConfigureAwait(true);

            _allEntries = entries.Select(item =>
            {
                // Ids are matched by their string form; a change by a user missing from the
                // directory shows the raw id instead of a name.
                var changedByDisplay = displayByUserId.TryGetValue(item.ChangedByPlatformUserId.ToString(), out var display)
                    ? display
                    : item.ChangedByPlatformUserId.ToString();
                return new BlacklistActivityRow
                {
                    EntityId = item.EntityId,
                    Action = item.Action,
                    ChangedByPlatformUserId = item.ChangedByPlatformUserId,
                    ChangedByDisplay = changedByDisplay,
                    Detail = item.Detail,
                    ChangedAtUtc = item.ChangedAtUtc,
                };
            }).ToList();

            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            // A failed load clears the cache and the view. The error text is set after ApplyFilter
            // so the empty-list message does not overwrite it.
            _allEntries = new();
            ApplyFilter();
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        // The filters narrow the query one after another and are only evaluated by the ordering
        // and ToList step below.
        IEnumerable<BlacklistActivityRow> query = _allEntries;

        if (SelectedActionFilter.Value is { } actionValue)
        {
            query = query.Where(e => string.Equals(e.Action, actionValue, StringComparison.Ordinal));
        }

        if (FilterFromDate is { } from)
        {
            // Both date bounds compare only the date part and are inclusive, so a record at 23:30
            // on the To day still passes. The UTC timestamp's date is compared with the picked
            // date without conversion.
            query = query.Where(e => e.ChangedAtUtc.Date >= from.Date);
        }

        if (FilterToDate is { } to)
        {
            query = query.Where(e => e.ChangedAtUtc.Date <= to.Date);
        }

        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // The search text is trimmed and matched case-insensitively against Detail, which is
            // skipped when null, or against the resolved changer name.
            var needle = SearchText.Trim();
            query = query.Where(e =>
                (e.Detail?.Contains(needle, StringComparison.OrdinalIgnoreCase) ?? false)
                || e.ChangedByDisplay.Contains(needle, StringComparison.OrdinalIgnoreCase));
        }

        // Newest first; the list is materialized before Entries is cleared, so the filter runs
        // once over the cache.
        var ordered = query.OrderByDescending(e => e.ChangedAtUtc).ToList();

        Entries.Clear();
        foreach (var row in ordered)
        {
            Entries.Add(row);
        }

        ExportCommand.RaiseCanExecuteChanged();
        // For example, 3 of 10 cached rows matching gives "3 / 10 aktivite kaydı (filtre
        // uygulandı)". An empty cache takes precedence over the counts.
        StatusMessage = _allEntries.Count == 0
            ? "Kara liste aktivitesi henüz yok."
            : Entries.Count == _allEntries.Count
                ? $"{Entries.Count} aktivite kaydı."
                : $"{Entries.Count} / {_allEntries.Count} aktivite kaydı (filtre uygulandı).";
    }

    private void ClearFilters()
    {
        // Backing fields are written directly so ApplyFilter runs once instead of once per setter;
        // the change notifications are raised by hand to update the bound controls.
        _searchText = null;
        _filterFromDate = null;
        _filterToDate = null;
        _selectedActionFilter = ActionFilterOptions[0];
        OnPropertyChanged(nameof(SearchText));
        OnPropertyChanged(nameof(FilterFromDate));
        OnPropertyChanged(nameof(FilterToDate));
        OnPropertyChanged(nameof(SelectedActionFilter));
        ApplyFilter();
    }

    private void Export()
    {
        if (Entries.Count == 0)
        {
            return;
        }

        // The suggested file name uses today's local date; cancelling the dialog leaves everything
        // unchanged.
        var dialog = new SaveFileDialog
        {
            Title = "Kara Liste Aktivitesini Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"kara-liste-aktivitesi-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Overwrites any existing file. Rows are written in the current filtered, sorted
            // order, not from the full cache.
            using var writer = new System.IO.StreamWriter(dialog.FileName, append: false, System.Text.Encoding.UTF8);
            writer.WriteLine("Tarih;Islem;Detay;IslemiYapan");
            foreach (var entry in Entries)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(entry.ChangedAtDisplay),
                    CsvField(entry.ActionDisplay),
                    CsvField(entry.Detail ?? string.Empty),
                    CsvField(entry.ChangedByDisplay)));
            }

            StatusMessage = $"{Entries.Count} aktivite kaydı dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are reported in the status text; other exceptions
            // propagate.
            StatusMessage = $"Dışa aktarma başarısız: {ex.Message}";
        }
    }

    private static string CsvField(string value)
    {
        // A field containing a semicolon, quote or line feed is wrapped in quotes with its inner
        // quotes doubled, so a"b;c becomes "a""b;c".
        return (value.Contains(';') || value.Contains('"') || value.Contains('\n'))
            ? $"\"{value.Replace("\"", "\"\"", StringComparison.Ordinal)}\""
            : value;
    }
}

/// <summary>
/// ToString returns Label so list controls without a template show the caption.
/// </summary>
public sealed record BlacklistActivityActionFilterOption(string? Value, string Label)
{
    public override string ToString() => Label;
}

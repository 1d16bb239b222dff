/*
 * Backs a WPF screen that lists storage migration jobs and lets an operator schedule, cancel,
 * notify about and export them. RefreshAsync loads the full job list from the migration service
 * into a private cache. ApplyFilter then copies the matching jobs into the bound Rows collection
 * and restores the previous selection by job id. Each action opens a themed modal dialog owned by
 * the main window, calls the migration service with the current session's user id, and refreshes
 * the list on success. Service failures surface as InvalidOperationException and are shown through
 * StatusMessage rather than rethrown.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Common;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Notifications;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.StorageMigrations;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class StorageMigrationsViewModel : ViewModelBase
{
    /// <summary>
    /// Unfiltered cache of the last successful load; Rows is always rebuilt from it, so the search
    /// can be changed without calling the service again.
    /// </summary>
    private readonly List<StorageMigrationJobRow> allRows = [];
    private readonly IStorageMigrationService migrationService;
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<StorageMigrationScheduleDialog> scheduleDialogFactory;
    private readonly Func<StorageMigrationCancelDialog> cancelDialogFactory;
    private readonly Func<ConfirmActionDialog> confirmDialogFactory;
    private readonly Func<NotificationHistoryDialog> notificationHistoryDialogFactory;
    private readonly WindowThemeManager themeManager;
    private bool hasItems;
    private StorageMigrationJobRow? selectedRow;
    /// <summary>
    /// Initial status shown until the first refresh completes.
    /// </summary>
    private string statusMessage = "Liste henüz yüklenmedi.";
    private string searchText = string.Empty;

    /// <summary>
    /// Filtered view bound to the grid; ApplyFilter is the only method that changes its contents.
    /// </summary>
    public ObservableCollection<StorageMigrationJobRow> Rows { get; } = [];

    public StorageMigrationsViewModel(
        IStorageMigrationService migrationService,
        ISubscriptionDirectoryService subscriptionDirectoryService,
        IStorageServerDirectoryService storageServerDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<StorageMigrationScheduleDialog> scheduleDialogFactory,
        Func<StorageMigrationCancelDialog> cancelDialogFactory,
        Func<ConfirmActionDialog> confirmDialogFactory,
        Func<NotificationHistoryDialog> notificationHistoryDialogFactory,
        WindowThemeManager themeManager)
    {
        this.migrationService = migrationService;
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.sessionStore = sessionStore;
        this.scheduleDialogFactory = scheduleDialogFactory;
        this.cancelDialogFactory = cancelDialogFactory;
        this.confirmDialogFactory = confirmDialogFactory;
        this.notificationHistoryDialogFactory = notificationHistoryDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(ScheduleAsync);
        // The CanExecute predicates read SelectedRow, SearchText and Rows, which is why their
        // setters and ApplyFilter raise CanExecuteChanged on these commands.
        CancelCommand = new AsyncRelayCommand(CancelAsync, () => SelectedRow is { CanCancel: true });
        SendNotificationCommand = new AsyncRelayCommand(SendNotificationAsync, () => SelectedRow is { CanSendNotification: true });
        NotificationHistoryCommand = new AsyncRelayCommand(ShowNotificationHistoryAsync, () => SelectedRow is not null);
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        ExportCommand = new RelayCommand(Export, () => Rows.Count > 0);
    }

    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand AddCommand { get; }
    public AsyncRelayCommand CancelCommand { get; }
    public AsyncRelayCommand SendNotificationCommand { get; }
    public AsyncRelayCommand NotificationHistoryCommand { get; }
    public RelayCommand SearchCommand { get; }
    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            // SetProperty returns true only when the value actually changed, so the Search button
            // is re-evaluated only on real edits; clearing the text does not re-filter by itself.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public StorageMigrationJobRow? SelectedRow
    {
        get => selectedRow;
        set
        {
            // Selection drives three commands, so all three are re-queried whenever the selected
            // job changes, including when ApplyFilter sets it to null.
            if (SetProperty(ref selectedRow, value))
            {
                CancelCommand.RaiseCanExecuteChanged();
                SendNotificationCommand.RaiseCanExecuteChanged();
                NotificationHistoryCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Reflects whether any jobs exist at all, not whether the current filter matched any.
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
    /// Public so the view can trigger the first load; the action methods also call it after a
    /// successful change so the grid shows the new server state.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Liste yükleniyor...";

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which is required because the lines
            // below mutate the bound ObservableCollection.
            var result = await migrationService.ListAsync(cancellationToken).ConfigureAwait(true);
            allRows.Clear();
            allRows.AddRange(result);
            ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            // Only InvalidOperationException is turned into a status message; the cached rows keep
            // their previous contents in that case.
            StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // A blank or whitespace-only term leaves the filter off, so a refresh with an empty search
        // shows every cached job.
        var term = SearchText?.Trim();
        IEnumerable<StorageMigrationJobRow> filtered = allRows;
        if (!string.IsNullOrWhiteSpace(term))
        {
            // Matches the trimmed term case-insensitively as a substring of any of five text
            // columns; for example "abc" matches a tenant titled "ABC Ltd".
            filtered = allRows.Where(r =>
                r.TenantTitle.Contains(term, StringComparison.OrdinalIgnoreCase)
                || r.ProductName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || r.SourceStorageServerName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || r.DestinationStorageServerName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || r.JobId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // The id is captured before Rows.Clear, because clearing the collection can reset the
        // grid's selection.
        var previouslySelectedId = SelectedRow?.JobId;
        Rows.Clear();
        foreach (var row in filtered)
        {
            Rows.Add(row);
        }

        // If the previously selected job is filtered out or no longer exists, FirstOrDefault
        // yields null and the selection is dropped.
        SelectedRow = Rows.FirstOrDefault(r => r.JobId == previouslySelectedId);
        HasItems = allRows.Count > 0;
        // Three messages: none loaded, all shown, or a filtered count; for example 3 matches out
        // of 10 jobs gives "3 / 10" followed by the filtered label.
        StatusMessage = allRows.Count == 0 ? "Planlanmış/devam eden bir taşıma işi yok." :
            Rows.Count == allRows.Count ? $"{allRows.Count} taşıma işi." :
            $"{Rows.Count} / {allRows.Count} taşıma işi (filtrelendi).";
        // Export is enabled by Rows.Count, which has just changed.
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task ScheduleAsync(CancellationToken cancellationToken)
    {
        IReadOnlyList<SubscriptionRow> subscriptions;
        IReadOnlyList<StorageServerRow> servers;
        try
        {
            // Subscriptions and servers are loaded one after another; if either call fails, the
            // dialog is not opened.
            subscriptions = await subscriptionDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            servers = await storageServerDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
            return;
        }

        // Only active subscriptions that already have a storage server can be migrated; the ids
        // are parsed with Guid.Parse, so they must be valid GUID strings, and a missing server
        // name is shown as "-".
        var subscriptionOptions = subscriptions
            .Where(s => s.Status == "Active" && s.AssignedStorageServerId is not null)
            .Select(s => new StorageMigrationSubscriptionOption(
                Guid.Parse(s.SubscriptionId), Guid.Parse(s.TenantId), s.TenantTitle, s.ProductName,
                Guid.Parse(s.AssignedStorageServerId!), s.AssignedStorageServerName ?? "-"))
            .OrderBy(o => o.TenantTitle, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // With nothing eligible the dialog would have no choices, so the method stops with an
        // explanatory status.
        if (subscriptionOptions.Count == 0)
        {
            StatusMessage = "Taşınabilir (aktif ve bir depolama sunucusuna atanmış) abonelik yok.";
            return;
        }

        // Only active servers are offered as destinations, sorted by name case-insensitively.
        var serverOptions = servers
            .Where(s => s.IsActive)
            .Select(s => new StorageServerOption(Guid.Parse(s.StorageServerId), s.Name))
            .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var dialog = scheduleDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // Application.Current can be null outside a running WPF app, in which case the dialog has
        // no owner.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        // The dialog's DataContext is expected to be the schedule view model; the option lists
        // must be assigned before ShowDialog so they are bound when the window opens.
        var vm = (StorageMigrationScheduleViewModel)dialog.DataContext;
        vm.SubscriptionOptions = subscriptionOptions;
        vm.DestinationStorageServerOptions = serverOptions;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Taşıma planlama işlemi iptal edildi.";
            return;
        }

        // The null-forgiving operators rely on the dialog returning true only after both a
        // subscription and a destination server are chosen.
        var subscription = vm.SelectedSubscription!;
        try
        {
            StatusMessage = "Taşıma planlanıyor...";
            await migrationService.ScheduleAsync(
                subscription.TenantId, subscription.SubscriptionId, vm.SelectedDestinationStorageServer!.StorageServerId,
                vm.ToScheduledStartAtUtc(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Taşıma planlandı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task CancelAsync(CancellationToken cancellationToken)
    {
        // The pattern re-checks CanCancel and captures the row, so a selection change during the
        // awaits below does not change which job is cancelled.
        if (SelectedRow is not { CanCancel: true } row)
        {
            return;
        }

        var dialog = cancelDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var vm = (StorageMigrationCancelViewModel)dialog.DataContext;
        // Only the tenant title and product name are passed, for display in the confirmation
        // dialog.
        vm.TenantTitle = row.TenantTitle;
        vm.ProductName = row.ProductName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İptal işlemi vazgeçildi.";
            return;
        }

        try
        {
            StatusMessage = "Taşıma işi iptal ediliyor...";
            // JobId is stored as a string on the row and parsed back to a Guid for the service
            // call.
            await migrationService.CancelAsync(Guid.Parse(row.JobId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Taşıma işi iptal edildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task SendNotificationAsync(CancellationToken cancellationToken)
    {
        // Same guard-and-capture pattern as CancelAsync, keyed on CanSendNotification.
        if (SelectedRow is not { CanSendNotification: true } row)
        {
            return;
        }

        var dialog = confirmDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var vm = (ConfirmActionViewModel)dialog.DataContext;
        // A cancelled job gets cancellation-notice wording; every other status gets the
        // scheduled-migration wording. Only the text differs, and both branches call the same
        // service method.
        if (row.Status == "Cancelled")
        {
            vm.HeaderText = "İptal Bildirimini Şimdi Gönder";
            vm.BodyText = $"'{row.TenantTitle}' kiracısının '{row.ProductName}' aboneliği için taşıma iptal edildi. " +
                          "Daha önce bildirim gönderilmiş olan kullanıcılara 'iptal edildi' bildirimi ŞİMDİ gönderilecek " +
                          "(daha önce iptal bildirimi almış olanlara tekrar gönderilmeyecek). Devam etmek istediğinizden emin misiniz?";
        }
        else
        {
            vm.HeaderText = "Bildirimi Şimdi Gönder";
            vm.BodyText = $"'{row.TenantTitle}' kiracısının '{row.ProductName}' aboneliği için planlı depolama taşıması bildirimi " +
                          "TÜM aktif kullanıcılarına ŞİMDİ gönderilecek (saatlik otomatik gönderim penceresi beklenmeyecek, " +
                          "daha önce bildirim almış olanlara tekrar gönderilmeyecek). Devam etmek istediğinizden emin misiniz?";
        }
        vm.ConfirmButtonText = "Gönder";
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Bildirim gönderimi vazgeçildi.";
            return;
        }

        try
        {
            StatusMessage = "Bildirim gönderiliyor...";
            await migrationService.SendNotificationAsync(Guid.Parse(row.JobId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bildirim gönderildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task ShowNotificationHistoryAsync(CancellationToken cancellationToken)
    {
        // Any selected job qualifies here; no status check is made.
        if (SelectedRow is not { } row)
        {
            return;
        }

        IReadOnlyList<NotificationHistoryRow> rows;
        try
        {
            StatusMessage = "Bildirim geçmişi yükleniyor...";
            rows = await migrationService.GetNotificationHistoryAsync(Guid.Parse(row.JobId), cancellationToken).ConfigureAwait(true);
            // After a successful load the status is reset to the plain row count of the current
            // view.
            StatusMessage = $"{Rows.Count} taşıma işi.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
            return;
        }

        // The dialog is opened only after the history has loaded, so a failed load shows just the
        // error status.
        var dialog = notificationHistoryDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var vm = (NotificationHistoryViewModel)dialog.DataContext;
        vm.DialogTitle = $"'{row.TenantTitle}' - Bildirim Geçmişi";
        vm.Rows = rows;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Exports the filtered Rows, not the full cache, so the file matches what the grid shows.
    /// </summary>
    private void Export()
    {
        if (Rows.Count == 0)
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Taşımaları Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"tasimalar-{DateTimeOffset.Now:yyyy-MM-dd}.csv"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Passing false overwrites an existing file; Encoding.UTF8 makes StreamWriter write a
            // byte order mark, which helps spreadsheet tools detect UTF-8.
            using var writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8);
            // Semicolon-separated header with one column per field written below, in the same
            // order.
            writer.WriteLine("Kiraci;Uygulama;KaynakSunucu;HedefSunucu;PlanlananBaslangic;Durum;Ilerleme;BildirimGonderildi;TasimaIsId");
            foreach (var row in Rows)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(row.TenantTitle),
                    CsvField(row.ProductName),
                    CsvField(row.SourceStorageServerName),
                    CsvField(row.DestinationStorageServerName),
                    CsvField(row.ScheduledStartAtDisplay),
                    CsvField(row.StatusDisplay),
                    CsvField(row.ProgressDisplay),
                    CsvField(row.NotificationSentDisplay),
                    CsvField(row.JobId)));
            }

            // Reached only if every row was written; the using declaration closes the file when
            // the method exits.
            StatusMessage = $"{Rows.Count} kayıt dışa aktarıldı.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + exception.Message;
        }
    }

    /// <summary>
    /// A field is quoted only when it contains a separator, quote or newline, and embedded quotes
    /// are doubled; for example a"b;c becomes "a""b;c" including the outer quotes.
    /// </summary>
    private static string CsvField(string value) =>
        value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// Falls back to Guid.Empty when there is no current session, so the service calls always
    /// receive a value.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

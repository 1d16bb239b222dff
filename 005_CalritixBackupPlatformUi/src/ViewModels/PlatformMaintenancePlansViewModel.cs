/*
 * Drives the admin panel that lists, schedules, edits, cancels and notifies about platform
 * maintenance plans. RefreshAsync loads every plan from the service into a private master list.
 * ApplyFilter copies the matching rows into the bound Rows collection, restores the selection by
 * PlanId and sets the status text. Each write action shows a modal dialog, calls the service once
 * the user confirms, then refreshes the list. Changing the selection, the search text or the
 * visible row count re-evaluates which commands are enabled. Export writes the visible rows to a
 * semicolon-separated CSV file.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Common;
using Calritix.Backup.Platform.Ui.MaintenancePlans;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Notifications;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>Platform yönetici bakım planlaması paneli (listele/zamanla/düzenle/iptal/bildirimi gönder/bildirim geçmişi/dışa aktar).</summary>
public sealed class PlatformMaintenancePlansViewModel : ViewModelBase
{
    private readonly IPlatformMaintenancePlanService maintenancePlanService;
    private readonly IPlatformSettingsService settingsService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Each command builds a fresh dialog from its factory. The code then casts the dialog's
    /// DataContext to a specific view model type, so a factory must return a dialog whose
    /// DataContext has that type, or the cast throws InvalidCastException.
    /// </summary>
    private readonly Func<PlatformMaintenancePlanEditDialog> editDialogFactory;
    private readonly Func<PlatformMaintenancePlanCancelDialog> cancelDialogFactory;
    private readonly Func<ConfirmActionDialog> confirmDialogFactory;
    private readonly Func<NotificationHistoryDialog> notificationHistoryDialogFactory;
    private readonly WindowThemeManager themeManager;

    /// <summary>
    /// Holds the unfiltered result of the last successful ListAsync. Rows is always rebuilt from
    /// this list, so clearing the search needs no round trip to the service.
    /// </summary>
    private readonly List<PlatformMaintenancePlanRow> allRows = [];
    private bool hasItems;
    private string statusMessage = "Liste henüz yüklenmedi.";
    private string searchText = string.Empty;
    private PlatformMaintenancePlanRow? selectedRow;

    public PlatformMaintenancePlansViewModel(
        IPlatformMaintenancePlanService maintenancePlanService,
        IPlatformSettingsService settingsService,
        IPlatformSessionStore sessionStore,
        Func<PlatformMaintenancePlanEditDialog> editDialogFactory,
        Func<PlatformMaintenancePlanCancelDialog> cancelDialogFactory,
        Func<ConfirmActionDialog> confirmDialogFactory,
        Func<NotificationHistoryDialog> notificationHistoryDialogFactory,
        WindowThemeManager themeManager)
    {
        this.maintenancePlanService = maintenancePlanService;
        this.settingsService = settingsService;
        this.sessionStore = sessionStore;
        this.editDialogFactory = editDialogFactory;
        this.cancelDialogFactory = cancelDialogFactory;
        this.confirmDialogFactory = confirmDialogFactory;
        this.notificationHistoryDialogFactory = notificationHistoryDialogFactory;
        this.themeManager = themeManager;

        // These CanExecute predicates read SelectedRow, SearchText and Rows.Count. They are only
        // re-queried when RaiseCanExecuteChanged is called, which is why the setters and
        // ApplyFilter raise it.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedRow is { CanEdit: true });
        CancelCommand = new AsyncRelayCommand(CancelAsync, () => SelectedRow is { CanCancel: true });
        SendNotificationCommand = new AsyncRelayCommand(SendNotificationAsync, () => SelectedRow is { CanSendNotification: true });
        NotificationHistoryCommand = new AsyncRelayCommand(ShowNotificationHistoryAsync, () => SelectedRow is not null);
        // The filter runs only when this command executes or after a refresh, not while the text
        // is typed.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        ExportCommand = new RelayCommand(Export, () => Rows.Count > 0);
    }

    public ObservableCollection<PlatformMaintenancePlanRow> Rows { get; } = [];
    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand AddCommand { get; }
    public AsyncRelayCommand EditCommand { get; }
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
            // SetProperty returns true only for an actual change, so an unchanged value raises no
            // notifications.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public PlatformMaintenancePlanRow? SelectedRow
    {
        get => selectedRow;
        set
        {
            // All four selection-dependent commands are re-evaluated; clearing the selection to
            // null disables every one of them.
            if (SetProperty(ref selectedRow, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                CancelCommand.RaiseCanExecuteChanged();
                SendNotificationCommand.RaiseCanExecuteChanged();
                NotificationHistoryCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// HasItems reflects the full list, so a search that matches nothing still reports that plans
    /// exist.
    /// </summary>
    public bool HasItems { get => hasItems; private set => SetProperty(ref hasItems, value); }
    public string StatusMessage { get => statusMessage; private set => SetProperty(ref statusMessage, value); }

    /// <summary>
    /// ConfigureAwait(true) resumes on the UI thread, so Rows and the bound properties are updated
    /// there. Only InvalidOperationException is caught; on failure both lists keep their previous
    /// contents and the status shows the message.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Liste yükleniyor...";
        try
        {
            var rows = await maintenancePlanService.ListAsync(cancellationToken).ConfigureAwait(true);
            allRows.Clear();
            allRows.AddRange(rows);
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        // Surrounding spaces are ignored, so " db " searches for "db". A blank term keeps every
        // row.
        var term = SearchText?.Trim();
        // A row matches when its title, its description (null treated as empty) or its PlanId
        // contains the term, ignoring case. For example, "DB" matches the title "weekly db patch".
        var filtered = string.IsNullOrWhiteSpace(term)
            ? (IEnumerable<PlatformMaintenancePlanRow>)allRows
            : allRows.Where(row =>
                row.Title.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                (row.Description ?? string.Empty).Contains(term, StringComparison.OrdinalIgnoreCase) ||
                row.PlanId.Contains(term, StringComparison.OrdinalIgnoreCase));

        // A refresh produces new row objects, so the selection is matched again by PlanId. If no
        // visible row has that id, SelectedRow becomes null.
        var previouslySelectedId = SelectedRow?.PlanId;
        Rows.Clear();
        foreach (var row in filtered)
        {
            Rows.Add(row);
        }

        SelectedRow = Rows.FirstOrDefault(r => r.PlanId == previouslySelectedId);
        HasItems = allRows.Count > 0;

        // With 10 plans loaded and 3 matching, the status reads "3 / 10 … (filtrelendi)". With all
        // 10 matching it shows just the count, and with none loaded it shows the empty-list
        // message.
        StatusMessage = allRows.Count == 0
            ? "Planlanmış bir bakım yok."
            : Rows.Count == allRows.Count
                ? $"{allRows.Count} bakım planı."
                : $"{Rows.Count} / {allRows.Count} bakım planı (filtrelendi).";
        // Rows.Count may have changed, and export is only enabled when at least one row is
        // visible.
        ExportCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The settings are loaded before the dialog opens so it knows the minimum notification lead
    /// time. If loading fails, no dialog is shown.
    /// </summary>
    private async Task AddAsync(CancellationToken cancellationToken)
    {
        int leadDays;
        try
        {
            var settings = await settingsService.LoadAsync(cancellationToken).ConfigureAwait(true);
            leadDays = settings.MaintenanceNotificationLeadDays;
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
            return;
        }

        // The current theme is applied before showing the dialog. Owner is the main window when an
        // Application exists, and stays null otherwise.
        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (PlatformMaintenancePlanEditViewModel)dialog.DataContext;
        viewModel.MinimumNotificationLeadDays = leadDays;
        // ShowDialog returns bool?, so both false and null count as the user backing out.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Bakım planlama işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Bakım planlanıyor...";
            // The refresh runs only after the create succeeds. If the create throws, the status
            // keeps the exception message and the list is left untouched.
            await maintenancePlanService.CreateAsync(
                viewModel.Title, viewModel.Description, viewModel.ToScheduledAtUtc(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bakım planlandı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        // The CanExecute rule is checked again here, and the row is captured so later selection
        // changes cannot affect the rest of the method.
        if (SelectedRow is not { CanEdit: true } row)
        {
            return;
        }

        int leadDays;
        try
        {
            var settings = await settingsService.LoadAsync(cancellationToken).ConfigureAwait(true);
            leadDays = settings.MaintenanceNotificationLeadDays;
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
            return;
        }

        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (PlatformMaintenancePlanEditViewModel)dialog.DataContext;
        viewModel.MinimumNotificationLeadDays = leadDays;
        // PlanId must hold GUID text, because Guid.Parse throws FormatException otherwise and this
        // method does not catch it.
        viewModel.PlanId = Guid.Parse(row.PlanId);
        viewModel.Title = row.Title;
        viewModel.Description = row.Description;
        // Only the local calendar date is passed in. For example, a plan at 22:30 UTC viewed at
        // UTC+3 falls on the next local day. ToScheduledAtUtc later builds the UTC instant from
        // the dialog's values.
        viewModel.ScheduledDate = row.ScheduledAtUtc.LocalDateTime.Date;
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Düzenleme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Bakım planı güncelleniyor...";
            // PlanId was set from the row above, so the null-forgiving access holds.
            await maintenancePlanService.UpdateAsync(
                viewModel.PlanId!.Value, viewModel.Title, viewModel.Description, viewModel.ToScheduledAtUtc(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bakım planı güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task CancelAsync(CancellationToken cancellationToken)
    {
        // Cancelling requires a row whose CanCancel flag is set. The dialog only receives the
        // title for display.
        if (SelectedRow is not { CanCancel: true } row)
        {
            return;
        }

        var dialog = cancelDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        ((PlatformMaintenancePlanCancelViewModel)dialog.DataContext).Title = row.Title;
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İptal işlemi vazgeçildi.";
            return;
        }

        try
        {
            StatusMessage = "Bakım planı iptal ediliyor...";
            await maintenancePlanService.CancelAsync(Guid.Parse(row.PlanId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bakım planı iptal edildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task SendNotificationAsync(CancellationToken cancellationToken)
    {
        // Sending requires a row whose CanSendNotification flag is set, whether the plan is active
        // or cancelled.
        if (SelectedRow is not { CanSendNotification: true } row)
        {
            return;
        }

        var dialog = confirmDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (ConfirmActionViewModel)dialog.DataContext;

        // Diyalog metni planın iptal edilmiş olup olmadığına göre değişir.
        if (row.IsCancelled)
        {
            viewModel.HeaderText = "İptal Bildirimini Şimdi Gönder";
            viewModel.BodyText = $"'{row.Title}' bakım planı iptal edildi. Daha önce bildirim gönderilmiş olan kiracıların TÜM aktif kullanıcılarına 'iptal edildi' bildirimi ŞİMDİ gönderilecek (daha önce iptal bildirimi almış olanlara tekrar gönderilmeyecek). Devam etmek istediğinizden emin misiniz?";
        }
        else
        {
            viewModel.HeaderText = "Bildirimi Şimdi Gönder";
            viewModel.BodyText = $"'{row.Title}' bakım planı için e-posta bildirimi TÜM kiracıların TÜM aktif kullanıcılarına ŞİMDİ gönderilecek (saatlik otomatik gönderim penceresi beklenmeyecek, daha önce bildirim almış olanlara tekrar gönderilmeyecek). Devam etmek istediğinizden emin misiniz?";
        }

        // The button label is set after the header and body, so both confirmation variants share
        // the same label.
        viewModel.ConfirmButtonText = "Gönder";
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Bildirim gönderimi vazgeçildi.";
            return;
        }

        try
        {
            StatusMessage = "Bildirim gönderiliyor...";
            // After a successful send the list is reloaded, so the row's flags and notification
            // status reflect the server state.
            await maintenancePlanService.SendNotificationAsync(Guid.Parse(row.PlanId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Bildirim gönderildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ShowNotificationHistoryAsync(CancellationToken cancellationToken)
    {
        if (SelectedRow is null)
        {
            return;
        }

        // The row is captured before the await, so the dialog title stays correct even if the
        // selection changes while the history is loading.
        var row = SelectedRow;
        IReadOnlyList<NotificationHistoryRow> rows;
        try
        {
            StatusMessage = "Bildirim geçmişi yükleniyor...";
            rows = await maintenancePlanService.GetNotificationHistoryAsync(Guid.Parse(row.PlanId), cancellationToken).ConfigureAwait(true);
            // After a successful load the status goes back to the count of visible rows.
            StatusMessage = $"{Rows.Count} bakım planı.";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
            return;
        }

        var dialog = notificationHistoryDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (NotificationHistoryViewModel)dialog.DataContext;
        viewModel.DialogTitle = $"'{row.Title}' - Bildirim Geçmişi";
        viewModel.Rows = rows;
        // The dialog's result is ignored because it only displays the history rows.
        dialog.ShowDialog();
    }

    private void Export()
    {
        // Repeats the ExportCommand rule in case Export is reached with an empty view.
        if (Rows.Count == 0)
        {
            return;
        }

        // The default file name carries today's local date in yyyy-MM-dd form.
        var saveDialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = "Bakım Planlarını Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"bakim-planlari-{DateTimeOffset.Now:yyyy-MM-dd}.csv"
        };
        if (saveDialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The writer overwrites any existing file. Encoding.UTF8 writes a byte-order mark,
            // which helps spreadsheet tools detect the encoding.
            using var writer = new StreamWriter(saveDialog.FileName, false, System.Text.Encoding.UTF8);
            writer.WriteLine("Baslik;Aciklama;PlanlananTarih;Durum;BildirimGonderildi;PlanId");
            // Exports the filtered Rows rather than allRows, so an active search limits the
            // output.
            foreach (var row in Rows)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(row.Title),
                    CsvField(row.Description ?? string.Empty),
                    CsvField(row.ScheduledAtDisplay),
                    CsvField(row.StatusDisplay),
                    CsvField(row.NotificationSentDisplay),
                    CsvField(row.PlanId)));
            }

            StatusMessage = $"{Rows.Count} kayıt dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + ex.Message;
        }
    }

    /// <summary>
    /// A value is quoted only if it contains ';', '"' or '\n', and inner quotes are doubled. For
    /// example, a"b;c becomes "a""b;c", while a value with only '\r' stays unquoted.
    /// </summary>
    private static string CsvField(string value) =>
        value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// Falls back to Guid.Empty when no session is present. This id is passed to every write call
    /// on the maintenance plan service.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

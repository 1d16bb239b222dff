/*
 * A WPF view model for a storage server list screen. It loads servers and regions from directory
 * services, keeps the full result in a private list, and copies a filtered view into the bound
 * Servers collection. Each action command opens a modal dialog from an injected factory, themes
 * it, sets the main window as its owner and fills its view model. After confirmation it calls the
 * directory service with the session user id and then reloads through RefreshAsync. Command
 * availability follows SelectedServer. Service failures raised as InvalidOperationException end up
 * in StatusMessage, and the visible rows can be exported to a semicolon-separated CSV file.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using Calritix.Backup.Application.Platform;
using System.Windows;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.StorageServers;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.MessageBox.Ui;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class StorageServersViewModel : ViewModelBase
{
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly IRegionDirectoryService regionDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<StorageServerEditDialog> storageServerEditDialogFactory;
    private readonly Func<StorageServerStatusDialog> storageServerStatusDialogFactory;
    private readonly Func<StorageServerMaintenanceDialog> storageServerMaintenanceDialogFactory;
    private readonly Func<StorageServerDeleteDialog> storageServerDeleteDialogFactory;
    private readonly Func<StorageServerCapacityHistoryDialog> storageServerCapacityHistoryDialogFactory;
    private readonly Func<StorageServerAssignedTenantsDialog> storageServerAssignedTenantsDialogFactory;
    private readonly WindowThemeManager themeManager;
    /// <summary>
    /// Unfiltered rows from the last successful refresh. ApplyFilter always reads from here rather
    /// than from Servers, so each search starts from the full set; HasItems and the totals in the
    /// status text also count this list.
    /// </summary>
    private readonly List<StorageServerRow> allServers = [];

    /// <summary>
    /// Replaced on every successful refresh and handed to the edit dialog for both add and edit.
    /// Until the first refresh it is empty, so a dialog opened before then gets no regions to
    /// choose from.
    /// </summary>
    private List<RegionOption> regionOptions = [];
    private bool hasItems;
    private string statusMessage = "Depolama sunucuları henüz yüklenmedi.";
    private string searchText = string.Empty;
    private StorageServerRow? selectedServer;

    public StorageServersViewModel(
        IStorageServerDirectoryService storageServerDirectoryService,
        IRegionDirectoryService regionDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<StorageServerEditDialog> storageServerEditDialogFactory,
        Func<StorageServerStatusDialog> storageServerStatusDialogFactory,
        Func<StorageServerMaintenanceDialog> storageServerMaintenanceDialogFactory,
        Func<StorageServerDeleteDialog> storageServerDeleteDialogFactory,
        Func<StorageServerCapacityHistoryDialog> storageServerCapacityHistoryDialogFactory,
        Func<StorageServerAssignedTenantsDialog> storageServerAssignedTenantsDialogFactory,
        WindowThemeManager themeManager)
    {
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.regionDirectoryService = regionDirectoryService;
        this.sessionStore = sessionStore;
        this.storageServerEditDialogFactory = storageServerEditDialogFactory;
        this.storageServerStatusDialogFactory = storageServerStatusDialogFactory;
        this.storageServerMaintenanceDialogFactory = storageServerMaintenanceDialogFactory;
        this.storageServerDeleteDialogFactory = storageServerDeleteDialogFactory;
        this.storageServerCapacityHistoryDialogFactory = storageServerCapacityHistoryDialogFactory;
        this.storageServerAssignedTenantsDialogFactory = storageServerAssignedTenantsDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedServer is not null);
        // Deletion is offered only for a row whose AssignedTenantCount is exactly zero; a server
        // with any assigned tenant keeps the button disabled.
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedServer is { AssignedTenantCount: 0 });
        // Activate and Deactivate are mutually exclusive on the selected row's IsActive flag; both
        // route into ChangeStatusAsync with the target state as the only difference.
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(true, ct), () => SelectedServer is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(false, ct), () => SelectedServer is { IsActive: true });
        ShowMaintenanceCommand = new AsyncRelayCommand(ShowMaintenanceAsync, () => SelectedServer is not null);
        ShowCapacityHistoryCommand = new AsyncRelayCommand(ShowCapacityHistoryAsync, () => SelectedServer is not null);
        ShowAssignedTenantsCommand = new AsyncRelayCommand(ShowAssignedTenantsAsync, () => SelectedServer is not null);
        TestCommand = new AsyncRelayCommand(TestAsync, () => SelectedServer is not null);
        // Enabled only for non-whitespace text. ApplyFilter also runs after every refresh, so a
        // cleared search box takes effect on the next reload.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // Depends on the filtered Servers count, which is why ApplyFilter raises CanExecuteChanged
        // for this command after rebuilding the collection.
        ExportCommand = new RelayCommand(Export, () => Servers.Count > 0);
    }

    public ObservableCollection<StorageServerRow> Servers { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand AddCommand { get; }
    public AsyncRelayCommand EditCommand { get; }
    public AsyncRelayCommand DeleteCommand { get; }
    public AsyncRelayCommand ActivateCommand { get; }
    public AsyncRelayCommand DeactivateCommand { get; }
    public AsyncRelayCommand ShowMaintenanceCommand { get; }
    public AsyncRelayCommand ShowCapacityHistoryCommand { get; }
    public AsyncRelayCommand ShowAssignedTenantsCommand { get; }
    public AsyncRelayCommand TestCommand { get; }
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

    public StorageServerRow? SelectedServer
    {
        get => selectedServer;
        set
        {
            if (SetProperty(ref selectedServer, value))
            {
                // Every command whose predicate reads SelectedServer must be re-queried here, or
                // its button keeps the enabled state of the previous row. Delete, Activate and
                // Deactivate also read fields of the row, which stay correct because a refresh
                // installs a new row instance through this setter.
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                ShowMaintenanceCommand.RaiseCanExecuteChanged();
                ShowCapacityHistoryCommand.RaiseCanExecuteChanged();
                ShowAssignedTenantsCommand.RaiseCanExecuteChanged();
                TestCommand.RaiseCanExecuteChanged();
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
    /// Fetches servers first, then active-filtered regions, with ConfigureAwait(true) so the
    /// collection and property updates below run back on the UI thread. Only
    /// InvalidOperationException is caught; other exceptions reach the caller. Because the buffers
    /// are replaced only after both calls succeed, a failed refresh keeps the previous list on
    /// screen and shows the error text instead.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Depolama sunucuları yükleniyor...";
        try
        {
            var servers = await storageServerDirectoryService
                .ListAsync(cancellationToken).ConfigureAwait(true);

            var regions = await regionDirectoryService
                .ListAsync(true, cancellationToken).ConfigureAwait(true);

            // Guid.Parse throws FormatException on a malformed region id, which the catch below
            // does not handle.
            regionOptions = [.. regions.Select(r => new RegionOption(Guid.Parse(r.RegionId), r.Name))];

            allServers.Clear();
            allServers.AddRange(servers);
            ApplyFilter();
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private void ApplyFilter()
    {
        // SearchText is never set to null by this class, but the null-conditional keeps a null
        // binding value from throwing here.
        var term = SearchText?.Trim();
        IEnumerable<StorageServerRow> filtered = allServers;

        if (!string.IsNullOrWhiteSpace(term))
        {
            // A row matches when the term appears, ignoring case, in its name, endpoint, region
            // (skipped when null) or id. For example, "ist" matches a region named "Istanbul" even
            // if the name and endpoint do not contain it.
            filtered = allServers.Where(s =>
                s.Name.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                s.Endpoint.Contains(term, StringComparison.OrdinalIgnoreCase) ||
                (s.Region is not null && s.Region.Contains(term, StringComparison.OrdinalIgnoreCase)) ||
                s.StorageServerId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Selection is carried over by id, not by reference, because a refresh produces new row
        // objects. If the previously selected row is filtered out, or nothing was selected,
        // FirstOrDefault yields null and the selection clears.
        var previouslySelectedId = SelectedServer?.StorageServerId;
        Servers.Clear();
        foreach (var server in filtered)
        {
            Servers.Add(server);
        }

        SelectedServer = Servers.FirstOrDefault(s => s.StorageServerId == previouslySelectedId);
        // Uses the unfiltered count, so a search with no matches still reports that items exist.
        HasItems = allServers.Count > 0;

        // Counts breached thresholds across all servers, not just the filtered ones, by exact
        // comparison with the row's display text for that warning state.
        var thresholdBreachedCount = allServers
            .Count(s => s.WarningStateDisplay == "Eşik Aşıldı");
        var thresholdHint = thresholdBreachedCount > 0
            ? $" - {thresholdBreachedCount} sunucu eşiği aştı"
            : string.Empty;

        // Three cases: no servers at all; filter shows everything; or a partial view. For example,
        // 10 servers with 3 matching the search and 2 over threshold gives "3 / 10 depolama
        // sunucusu (filtrelendi). - 2 sunucu eşiği aştı".
        StatusMessage = allServers.Count == 0
            ? "Henüz depolama sunucusu yok."
            : Servers.Count == allServers.Count
                ? $"{allServers.Count} depolama sunucusu.{thresholdHint}"
                : $"{Servers.Count} / {allServers.Count} depolama sunucusu (filtrelendi).{thresholdHint}";

        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        // Theme and owner are set before ShowDialog so the modal window opens styled and centred
        // on the main window. Owner is null when there is no current application or main window.
        // The DataContext cast fails with InvalidCastException if the factory's dialog carries a
        // different view model.
        var dialog = storageServerEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Depolama Sunucusu";
        // Capacity can be typed only when creating; the edit path sets this to false.
        viewModel.IsCapacityEditable = true;
        viewModel.RegionOptions = regionOptions;

        // ShowDialog returns a nullable bool, and both false and null count as cancellation.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Depolama sunucusu ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Depolama sunucusu oluşturuluyor...";
            await storageServerDirectoryService.CreateAsync(
                    viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Depolama sunucusu oluşturuldu.";
            // The reload replaces the "created" message with the count text from ApplyFilter,
            // unless the reload itself fails.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        // The row is captured before the modal dialog and the await, so later changes to
        // SelectedServer do not redirect the update to another server.
        var server = SelectedServer;
        var dialog = storageServerEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Depolama Sunucusunu Düzelt";
        viewModel.IsCapacityEditable = false;
        viewModel.RegionOptions = regionOptions;

        viewModel.LoadFrom(server);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Depolama sunucusu düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Depolama sunucusu güncelleniyor...";
            // The version sent is the one on the row from the last refresh. It is not re-read
            // before the update.
            await storageServerDirectoryService.UpdateAsync(
                    Guid.Parse(server.StorageServerId),
                    viewModel.ToRequest(),
                    server.Version,
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Depolama sunucusu güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        var server = SelectedServer;

        // Repeats the command's CanExecute rule for callers that bypass it, reporting that the
        // server is already in the requested state instead of opening the dialog.
        if (server.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive
                ? "Bu depolama sunucusu zaten aktif."
                : "Bu depolama sunucusu zaten pasif.";
            return;
        }

        var dialog = storageServerStatusDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerStatusViewModel)dialog.DataContext;
        // The status dialog receives only the name and the target state. The reason and note it
        // collects are read back after confirmation.
        viewModel.ServerName = server.Name;
        viewModel.TargetIsActive = targetIsActive;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Sunucu aktif yapılıyor..." : "Sunucu pasif yapılıyor...";
            await storageServerDirectoryService.ChangeStatusAsync(
                    Guid.Parse(server.StorageServerId),
                    targetIsActive,
                    viewModel.SelectedReason!.Value,
                    viewModel.Note,
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = targetIsActive ? "Sunucu aktif yapıldı." : "Sunucu pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        var server = SelectedServer;
        var dialog = storageServerDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerDeleteViewModel)dialog.DataContext;
        viewModel.ServerName = server.Name;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Depolama sunucusu siliniyor...";
            // Reached only for a row whose AssignedTenantCount was zero when the command was
            // evaluated; the service call takes just the id and the acting user.
            await storageServerDirectoryService.DeleteAsync(
                    Guid.Parse(server.StorageServerId),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Depolama sunucusu silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ShowMaintenanceAsync(CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        var server = SelectedServer;
        var dialog = storageServerMaintenanceDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerMaintenanceViewModel)dialog.DataContext;
        viewModel.ServerName = server.Name;
        // Pre-fills the dialog with the row's current scheduled maintenance time, if any. The
        // confirmed value is read back through ToScheduledAtUtc.
        viewModel.LoadFrom(server.ScheduledMaintenanceAtUtc);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Bakım planlama işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Bakım tarihi kaydediliyor...";
            await storageServerDirectoryService.ScheduleMaintenanceAsync(
                    Guid.Parse(server.StorageServerId),
                    viewModel.ToScheduledAtUtc(),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Bakım tarihi kaydedildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ShowCapacityHistoryAsync(CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        var server = SelectedServer;
        var dialog = storageServerCapacityHistoryDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerCapacityHistoryViewModel)dialog.DataContext;
        // The history dialog gets the server id itself and loads its own data; this method only
        // passes the id, name and current capacity.
        viewModel.StorageServerId = Guid.Parse(server.StorageServerId);
        viewModel.ServerName = server.Name;
        viewModel.CurrentCapacityGb = server.TotalCapacityGb;

        // The dialog result is ignored and the list is reloaded however the dialog closed. The
        // other dialogs reload only after a confirmed change.
        dialog.ShowDialog();

        await RefreshAsync(cancellationToken).ConfigureAwait(true);
    }

    private async Task TestAsync(CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        var server = SelectedServer;

        try
        {
            StatusMessage = $"{server.Name} test ediliyor...";
            var result = await storageServerDirectoryService
                .TestConnectionAsync(Guid.Parse(server.StorageServerId), cancellationToken)
                .ConfigureAwait(true);

            // Both outcomes are reported in a message box rather than the status line, which is
            // cleared first. The icon is Information on success and Warning otherwise. No reload
            // follows because a test changes no stored data.
            StatusMessage = string.Empty;
            AppMessageBox.Show(
                $"{server.Name}: {result.Message}",
                "Bağlantı Testi",
                MessageBoxButton.OK,
                result.Success ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = string.Empty;
            AppMessageBox.Show(
                $"{server.Name}: {ex.Message}",
                "Bağlantı Testi",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
        }
    }

    private async Task ShowAssignedTenantsAsync(CancellationToken cancellationToken)
    {
        if (SelectedServer is null)
        {
            return;
        }

        var server = SelectedServer;

        try
        {
            // Tenants are fetched before the dialog is built, so a service failure only sets the
            // status text and no empty dialog opens. Nothing is reloaded afterwards.
            StatusMessage = $"Atanmış kiracılar yükleniyor...";
            var tenants = await storageServerDirectoryService
                .ListAssignedTenantsAsync(Guid.Parse(server.StorageServerId), cancellationToken)
                .ConfigureAwait(true);

            var dialog = storageServerAssignedTenantsDialogFactory();
            themeManager.ApplyCurrent(dialog);
            dialog.Owner = System.Windows.Application.Current?.MainWindow;
            var viewModel = (StorageServerAssignedTenantsViewModel)dialog.DataContext;
            viewModel.ServerName = server.Name;
            viewModel.Tenants = tenants;
            dialog.ShowDialog();

            StatusMessage = $"{server.Name} sunucusu görüntülendi.";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Exports the filtered Servers collection, not allServers, so an active search limits the file
    /// to matching rows. The default file name carries the local date in yyyy-MM-dd form.
    /// </summary>
    private void Export()
    {
        if (Servers.Count == 0)
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Depolama Sunucularını Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"depolama-sunuculari-{DateTimeOffset.Now:yyyy-MM-dd}.csv"
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The false argument overwrites an existing file. Encoding.UTF8 makes StreamWriter
            // write a byte order mark at the start.
            using var writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8);
            // Twelve semicolon-separated columns, in the same order as the fields written per row
            // below.
            writer.WriteLine("Durum;Ad;Endpoint;Bolge;ToplamKapasite;GercekKullanim;AyrilmisKapasite;AyrilmisYuzde;EsikDurumu;PlanliBakimTarihi;AtanmisKiraciSayisi;SunucuId");

            foreach (var server in Servers)
            {
                // Text fields go through CsvField so embedded separators stay inside one column.
                // The tenant count is written with the invariant culture and no quoting, since an
                // integer can contain no separator.
                writer.WriteLine(string.Join(';',
                    CsvField(server.StatusText),
                    CsvField(server.Name),
                    CsvField(server.Endpoint),
                    CsvField(server.Region ?? string.Empty),
                    CsvField(server.TotalCapacityDisplay),
                    CsvField(server.UsedCapacityDisplay),
                    CsvField(server.AllocatedCapacityDisplay),
                    CsvField(server.AllocationPercentDisplay),
                    CsvField(server.WarningStateDisplay),
                    CsvField(server.ScheduledMaintenanceDisplay),
                    server.AssignedTenantCount.ToString(CultureInfo.InvariantCulture),
                    CsvField(server.StorageServerId)));
            }

            StatusMessage = $"{Servers.Count} depolama sunucusu dışa aktarıldı.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"Dışa aktarma başarısız: {ex.Message}";
        }
    }

    /// <summary>
    /// Wraps a value in double quotes only when it contains a semicolon, a double quote or a line
    /// feed, doubling each inner quote. For example, a;"b becomes "a;""b", and plain text is
    /// returned unchanged.
    /// </summary>
    private static string CsvField(string value)
    {
        return value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? $"\"{value.Replace("\"", "\"\"", StringComparison.Ordinal)}\""
            : value;
    }

    /// <summary>
    /// With no current session the id falls back to Guid.Empty, and that value is passed to the
    /// service calls as the acting user.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

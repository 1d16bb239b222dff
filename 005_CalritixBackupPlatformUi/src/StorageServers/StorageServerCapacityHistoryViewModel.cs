/*
 * Drives the capacity history list of one storage server. RefreshAsync loads the rows from the
 * directory service, takes the current capacity from the latest row and restores the previous
 * selection. Add, Edit and Delete each open a modal dialog, send the confirmed change with the
 * session user's id, and then reload through RefreshAsync. The caller sets StorageServerId,
 * ServerName and optionally HostWindow before any command runs. CurrentCapacityGb is shared state:
 * the refresh updates it and the increase dialog uses it as its lower bound.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed class StorageServerCapacityHistoryViewModel : ViewModelBase
{
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// A new dialog is created on every command run, because a closed WPF window cannot be shown
    /// again.
    /// </summary>
    private readonly Func<StorageServerCapacityIncreaseDialog> increaseDialogFactory;
    private readonly Func<StorageServerCapacityEditDialog> editDialogFactory;
    private readonly Func<StorageServerCapacityDeleteDialog> deleteDialogFactory;
    private readonly WindowThemeManager themeManager;
    private StorageServerCapacityChangeRow? selectedChange;
    private bool hasChanges;
    private string statusMessage = string.Empty;

    public StorageServerCapacityHistoryViewModel(
        IStorageServerDirectoryService storageServerDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<StorageServerCapacityIncreaseDialog> increaseDialogFactory,
        Func<StorageServerCapacityEditDialog> editDialogFactory,
        Func<StorageServerCapacityDeleteDialog> deleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.sessionStore = sessionStore;
        this.increaseDialogFactory = increaseDialogFactory;
        this.editDialogFactory = editDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        // Edit and Delete are enabled only for the row flagged IsLatest, so only the most recent
        // increase can be changed or undone. With no selection, both commands stay disabled.
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedChange?.IsLatest == true);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedChange?.IsLatest == true);
    }

    /// <summary>
    /// Identifies the server in every service call, so it must be set before RefreshAsync or any
    /// command runs.
    /// </summary>
    public Guid StorageServerId { get; set; }

    private string serverName = string.Empty;

    public string ServerName
    {
        get => serverName;
        set
        {
            // HeaderText is computed from ServerName, so its change is announced here so that
            // bindings re-read it.
            if (SetProperty(ref serverName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>Detay ekranından açıldığındaki mevcut ham kapasite; varsayılanı (manuel yol için) yüklenen listenin en güncel kaydından alınır.</summary>
    public double CurrentCapacityGb { get; set; }

    public string HeaderText => $"'{ServerName}' sunucusunun kapasite artırımları";

    /// <summary>
    /// Detay ekranından açıldığında bu ekranların o pencerenin
    /// üstünde açılması için ayarlanır (null ise ana pencere kullanılır).
    /// </summary>
    public Window? HostWindow { get; set; }

    public bool HasChanges
    {
        get => hasChanges;
        private set
        {
            // HasNoChanges is derived from HasChanges, so it is raised together with it.
            if (SetProperty(ref hasChanges, value))
            {
                OnPropertyChanged(nameof(HasNoChanges));
            }
        }
    }

    public bool HasNoChanges => !HasChanges;

    public ObservableCollection<StorageServerCapacityChangeRow> Changes { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand AddCommand { get; }
    public AsyncRelayCommand EditCommand { get; }
    public AsyncRelayCommand DeleteCommand { get; }

    public StorageServerCapacityChangeRow? SelectedChange
    {
        get => selectedChange;
        set
        {
            // Edit and Delete enablement depends on the selection, so both commands re-query
            // CanExecute whenever the selected row changes.
            if (SetProperty(ref selectedChange, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kapasite artırımları yükleniyor...";

        try
        {
            // ConfigureAwait(true) resumes on the UI thread, which the ObservableCollection and
            // the bound properties updated below require.
            var items = await storageServerDirectoryService.ListCapacityHistoryAsync(StorageServerId, cancellationToken).ConfigureAwait(true);
            // The previous selection is read before Changes is cleared, so it still refers to the
            // row chosen before the reload.
            var previouslySelectedId = SelectedChange?.ChangeId;
            Changes.Clear();
            foreach (var row in items)
            {
                Changes.Add(row);
            }

            // Yeni kapasite artırımı penceresi varsayılan olarak bu en güncel kaydı
            // kullansın diye, popup açılmadan önce CurrentCapacityGb de güncellenir.
            var latest = Changes.FirstOrDefault(c => c.IsLatest);
            if (latest is not null)
            {
                CurrentCapacityGb = latest.NewCapacityGb;
            }

            // Reselects by ChangeId among the new row objects. If that row no longer exists, for
            // example after an undo, the selection becomes null and Edit and Delete are disabled.
            SelectedChange = Changes.FirstOrDefault(c => c.ChangeId == previouslySelectedId);
            HasChanges = Changes.Count > 0;
            // With three rows the status reads "3 kapasite artırımı."; an empty list shows the
            // not-yet message and leaves HasChanges false.
            StatusMessage = Changes.Count == 0
                ? "Bu sunucu için henüz kapasite artırımı yapılmadı."
                : $"{Changes.Count} kapasite artırımı.";
        }
        catch (InvalidOperationException exception)
        {
            // Only InvalidOperationException is turned into a status message here; any other
            // exception type leaves the method.
            StatusMessage = exception.Message;
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = increaseDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // Owner keeps the modal dialog above the detail window when one is set, otherwise above
        // the main window. With no running Application the owner stays null.
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        // The dialog's constructor sets its DataContext to the increase view model, so this cast
        // reaches the same instance the dialog validates.
        var viewModel = (StorageServerCapacityIncreaseViewModel)dialog.DataContext;
        viewModel.ServerName = ServerName;
        // This value is the lower bound for the dialog's Validate. For example, 1000 GB here
        // rejects any new value up to and including 1000.
        viewModel.CurrentCapacityGb = CurrentCapacityGb;

        // ShowDialog blocks until the dialog closes. Only a DialogResult of true counts as
        // confirmed; false or null, as when the window is simply closed, cancels.
        var confirmed = dialog.ShowDialog() == true;
        if (!confirmed)
        {
            StatusMessage = "Kapasite artırma iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kapasite artırılıyor...";
            // The service receives the new total in bytes, not the increment. The refresh
            // afterwards updates CurrentCapacityGb from the new latest row.
            await storageServerDirectoryService.IncreaseCapacityAsync(
                StorageServerId,
                viewModel.ToNewTotalCapacityBytes(),
                viewModel.Note,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kapasite artırıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedChange is null)
        {
            return;
        }

        // The chosen row is kept in a local so that the id and values sent after the dialog and
        // the await do not follow later selection changes.
        var selected = SelectedChange;

        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerCapacityEditViewModel)dialog.DataContext;
        viewModel.ServerName = ServerName;
        viewModel.LoadFrom(selected);

        var confirmed = dialog.ShowDialog() == true;
        if (!confirmed)
        {
            StatusMessage = "Kapasite artırımı düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kapasite artırımı güncelleniyor...";
            await storageServerDirectoryService.UpdateCapacityIncreaseAsync(
                StorageServerId,
                Guid.Parse(selected.ChangeId),
                viewModel.ToNewTotalCapacityBytes(),
                viewModel.Note,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kapasite artırımı güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedChange is null)
        {
            return;
        }

        var selected = SelectedChange;

        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var viewModel = (StorageServerCapacityDeleteViewModel)dialog.DataContext;
        viewModel.ServerName = ServerName;
        // Shows the capacity the server returns to once this increase is undone.
        viewModel.PreviousCapacityDisplay = selected.PreviousCapacityDisplay;

        var confirmed = dialog.ShowDialog() == true;
        if (!confirmed)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kapasite artırımı geri alınıyor...";
            await storageServerDirectoryService.DeleteCapacityIncreaseAsync(
                StorageServerId,
                Guid.Parse(selected.ChangeId),
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kapasite artırımı geri alındı.";
            // The server is back at the previous capacity; the refresh below finds no latest row
            // to take it from when the undone increase was the only one.
            CurrentCapacityGb = selected.PreviousCapacityGb;
            // If other increases remain, this refresh overwrites CurrentCapacityGb with the new
            // latest row's value.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private Guid CurrentPlatformUserId()
    {
        // With no active session, the id falls back to Guid.Empty instead of throwing.
        return sessionStore.Current?.UserId ?? Guid.Empty;
    }
}

using System.Collections.ObjectModel;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.Subscriptions;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Lists subscriptions whose data retention has run out and approves their permanent deletion,
/// one row at a time after a confirmation dialog. The list is re-read after each approval.
/// </summary>
public sealed class SubscriptionPendingDeletionViewModel : ViewModelBase
{
    private readonly ISubscriptionDataDeletionQueueService deletionQueueService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<SubscriptionPendingDeletionApproveDialog> approveDialogFactory;
    private readonly WindowThemeManager themeManager;
    private SubscriptionPendingDeletionRow? selectedRow;
    private bool hasItems;
    private string statusMessage = "Liste henüz yüklenmedi.";

    public SubscriptionPendingDeletionViewModel(
        ISubscriptionDataDeletionQueueService deletionQueueService,
        IPlatformSessionStore sessionStore,
        Func<SubscriptionPendingDeletionApproveDialog> approveDialogFactory,
        WindowThemeManager themeManager)
    {
        this.deletionQueueService = deletionQueueService;
        this.sessionStore = sessionStore;
        this.approveDialogFactory = approveDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // The SelectedRow setter re-raises CanExecuteChanged, so the button follows the selection.
        ApproveCommand = new AsyncRelayCommand(ApproveAsync, () => SelectedRow is not null);
    }

    public ObservableCollection<SubscriptionPendingDeletionRow> Rows { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand ApproveCommand { get; }

    public SubscriptionPendingDeletionRow? SelectedRow
    {
        get => selectedRow;
        set
        {
            if (SetProperty(ref selectedRow, value))
            {
                ApproveCommand.RaiseCanExecuteChanged();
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
        StatusMessage = "Liste yükleniyor...";

        try
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread, where the bound Rows
            // collection must be changed. A failed fetch leaves the previous rows on screen.
            var items = await deletionQueueService.ListAsync(cancellationToken).ConfigureAwait(true);
            // Rows are new instances after each fetch, so the selection is restored by id.
            var previouslySelectedId = SelectedRow?.SubscriptionId;

            Rows.Clear();
            foreach (var item in items)
            {
                Rows.Add(item);
            }

            SelectedRow = Rows.FirstOrDefault(r => r.SubscriptionId == previouslySelectedId);
            HasItems = Rows.Count > 0;
            StatusMessage = Rows.Count == 0
                ? "Silinmeyi bekleyen abonelik verisi yok."
                : $"{Rows.Count} abonelik silinmeyi bekliyor.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task ApproveAsync(CancellationToken cancellationToken)
    {
        if (SelectedRow is not { } row)
        {
            return;
        }

        var dialog = approveDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (SubscriptionPendingDeletionApproveViewModel)dialog.DataContext;
        viewModel.TenantTitle = row.TenantTitle;
        viewModel.ProductName = row.ProductName;
        // The warning text differs when storage data exists on a server.
        viewModel.HasStorageData = row.HasStorageData;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme onayı iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Abonelik verisi siliniyor...";
            var deletedObjectCount = await deletionQueueService
                .ApproveAsync(Guid.Parse(row.SubscriptionId), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            // The list is re-read first, so the result below is not replaced by the count text.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            StatusMessage = row.HasStorageData
                ? $"Abonelik verisi silindi ({deletedObjectCount} nesne)."
                : "Abonelik silindi olarak işaretlendi.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Falls back to Guid.Empty when there is no current session.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

/*
 * Manages a product's agreement versions: loading, publishing, viewing, marking one as current,
 * and deleting. Each action that needs input opens a modal dialog from a factory, applies the
 * current theme, and sets the owner to HostWindow or else the application's main window. The
 * action then calls the product directory service and reloads the list. ProductId and ProductName
 * must be set before the first refresh. SelectedVersion decides which commands are enabled.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Products;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionAgreementsViewModel : ViewModelBase
{
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Each factory call yields a new dialog, and its DataContext is later cast to the matching
    /// view model type, so the dialog's constructor must have set that view model.
    /// </summary>
    private readonly Func<SubscriptionAgreementPublishDialog> publishDialogFactory;
    private readonly Func<SubscriptionAgreementDeleteDialog> deleteDialogFactory;
    private readonly Func<SubscriptionAgreementViewDialog> viewDialogFactory;
    private readonly Func<ProductSaveConfirmationDialog> saveConfirmationDialogFactory;
    private readonly WindowThemeManager themeManager;
    private SubscriptionAgreementVersionRow selectedVersion;
    private bool hasVersions;
    private string statusMessage = string.Empty;

    public SubscriptionAgreementsViewModel(
        IProductDirectoryService productDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<SubscriptionAgreementPublishDialog> publishDialogFactory,
        Func<SubscriptionAgreementDeleteDialog> deleteDialogFactory,
        Func<SubscriptionAgreementViewDialog> viewDialogFactory,
        Func<ProductSaveConfirmationDialog> saveConfirmationDialogFactory,
        WindowThemeManager themeManager)
    {
        this.productDirectoryService = productDirectoryService;
        this.sessionStore = sessionStore;
        this.publishDialogFactory = publishDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.viewDialogFactory = viewDialogFactory;
        this.saveConfirmationDialogFactory = saveConfirmationDialogFactory;
        this.themeManager = themeManager;

        // Rules for the enable predicates below: View needs a selection, Set Current needs a
        // non-current row, and Delete also needs zero acceptances. For example, a non-current row
        // with AcceptanceCount 3 can be set current but not deleted.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        PublishCommand = new AsyncRelayCommand(PublishAsync);
        ViewCommand = new RelayCommand(ViewSelected, () => SelectedVersion != null);
        SetCurrentCommand = new AsyncRelayCommand(SetCurrentAsync, () => SelectedVersion is { IsCurrent: false });
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedVersion is { IsCurrent: false, AcceptanceCount: 0 });
    }

    /// <summary>
    /// Sent with every service call, to list, publish, set current and delete.
    /// </summary>
    public System.Guid ProductId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public string HeaderText => $"'{ProductName}' uygulamasının sözleşme versiyonları";

    public ObservableCollection<SubscriptionAgreementVersionRow> Versions { get; } = [];

    /// <summary>
    /// Owner for child dialogs; while null, they fall back to the application's main window.
    /// </summary>
    public Window HostWindow { get; set; }

    public bool HasVersions
    {
        get => hasVersions;
        private set
        {
            if (SetProperty(ref hasVersions, value))
            {
                OnPropertyChanged(nameof(HasNoVersions));
            }
        }
    }

    /// <summary>
    /// Derived from HasVersions, whose setter raises its change notification.
    /// </summary>
    public bool HasNoVersions => !HasVersions;

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand PublishCommand { get; }

    public RelayCommand ViewCommand { get; }

    public AsyncRelayCommand SetCurrentCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public SubscriptionAgreementVersionRow SelectedVersion
    {
        get => selectedVersion;
        set
        {
            // The three predicates read SelectedVersion, so each command re-queries its enabled
            // state only when the selection actually changes.
            if (SetProperty(ref selectedVersion, value))
            {
                ViewCommand.RaiseCanExecuteChanged();
                SetCurrentCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    /// <summary>
    /// Fetches the versions, rebuilds the bound collection in place, restores the selection and
    /// sets a status text. Only InvalidOperationException is turned into a status message; other
    /// exception types reach the caller.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Sözleşme versiyonları yükleniyor...";
        try
        {
            var versions = await productDirectoryService.ListAgreementVersionsAsync(
                ProductId,
                cancellationToken).ConfigureAwait(true);

            // The id is taken before the list is cleared, so the selection can be matched again by
            // VersionId rather than by object reference.
            var previouslySelectedId = SelectedVersion?.VersionId;
            Versions.Clear();
            foreach (var version in versions)
            {
                Versions.Add(version);
            }

            // If the earlier row is no longer returned, no row matches and the selection becomes
            // null, which disables all three selection-based commands.
            SelectedVersion = Versions.FirstOrDefault(v => v.VersionId == previouslySelectedId);
            HasVersions = Versions.Count > 0;
            // For example, three rows give a status of "3 versiyon.", and zero rows give the
            // not-yet-published message.
            StatusMessage = Versions.Count == 0
                ? "Bu ürün için henüz bir sözleşme versiyonu yayınlanmadı."
                : $"{Versions.Count} versiyon.";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Publishing takes two user steps: the form dialog, which validates itself, and then a
    /// confirmation warning that the text cannot be changed afterwards. Cancelling either step only
    /// sets a status, and success reloads the list.
    /// </summary>
    private async Task PublishAsync(CancellationToken cancellationToken)
    {
        var dialog = publishDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        // This is the same view model instance the dialog validated, so its label, text and flag
        // are read after the dialog closes.
        var publishViewModel = (SubscriptionAgreementPublishViewModel)dialog.DataContext;
        publishViewModel.ProductName = ProductName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Sözleşme versiyonu yayınlama iptal edildi.";
            return;
        }

        // The clause about marking the version as current is added only when MarkAsCurrent is
        // true.
        var confirmationMessage =
            $"'{ProductName}' için '{publishViewModel.VersionLabel}' sözleşme versiyonu yayınlanacak{(publishViewModel.MarkAsCurrent ? " ve GÜNCEL olarak işaretlenecek" : string.Empty)}. Yayınlandıktan SONRA bu metin bir daha değiştirilemez.";
        if (!ConfirmSave("Sözleşme Versiyonu Yayınlamayı Onayla", confirmationMessage))
        {
            StatusMessage = "Sözleşme versiyonu yayınlama iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Sözleşme versiyonu yayınlanıyor...";
            await productDirectoryService.PublishAgreementVersionAsync(
                ProductId,
                publishViewModel.VersionLabel,
                publishViewModel.Text,
                publishViewModel.MarkAsCurrent,
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Sözleşme versiyonu yayınlandı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Shows the selected version's label and text read-only; the dialog result is ignored.
    /// </summary>
    private void ViewSelected()
    {
        if (SelectedVersion == null)
        {
            return;
        }

        // A local copy keeps the row fixed even if SelectedVersion changes while the dialog is
        // open.
        var version = SelectedVersion;
        var dialog = viewDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var viewViewModel = (SubscriptionAgreementViewViewModel)dialog.DataContext;
        viewViewModel.VersionLabel = version.VersionLabel!;
        viewViewModel.Text = version.Text!;
        dialog.ShowDialog();
    }

    /// <summary>
    /// Unlike publish and delete, this action asks for no confirmation before calling the service.
    /// </summary>
    private async Task SetCurrentAsync(CancellationToken cancellationToken)
    {
        if (SelectedVersion == null)
        {
            return;
        }

        var version = SelectedVersion;
        try
        {
            StatusMessage = "Güncel sözleşme versiyonu işaretleniyor...";
            // VersionId is stored as a string and parsed into a Guid for the service, together
            // with the acting user's id.
            await productDirectoryService.SetCurrentAgreementVersionAsync(
                ProductId,
                System.Guid.Parse(version.VersionId),
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Güncel sözleşme versiyonu güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// After the user confirms in the delete dialog, deletes the selected version as the current
    /// user and then reloads. Cancelling leaves the data unchanged.
    /// </summary>
    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedVersion == null)
        {
            return;
        }

        var version = SelectedVersion;
        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var deleteViewModel = (SubscriptionAgreementDeleteViewModel)dialog.DataContext;
        deleteViewModel.VersionLabel = version.VersionLabel!;

        // A dialog closed without confirming returns false or null, and both count as a cancel.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Sözleşme versiyonu siliniyor...";
            await productDirectoryService.DeleteAgreementVersionAsync(
                ProductId,
                System.Guid.Parse(version.VersionId),
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Sözleşme versiyonu silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Shows the shared save-confirmation dialog with the given header and message.
    /// </summary>
    private bool ConfirmSave(string headerText, string message)
    {
        var dialog = saveConfirmationDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var confirmationViewModel = (ProductSaveConfirmationViewModel)dialog.DataContext;
        confirmationViewModel.HeaderText = headerText;
        confirmationViewModel.Message = message;
        // Only an explicit true result counts as consent.
        return dialog.ShowDialog() == true;
    }

    /// <summary>
    /// Uses the signed-in session's user id, or Guid.Empty when there is no current session.
    /// </summary>
    private System.Guid CurrentPlatformUserId()
    {
        return sessionStore.Current?.UserId ?? System.Guid.Empty;
    }
}

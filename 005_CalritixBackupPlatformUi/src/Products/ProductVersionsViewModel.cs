/*
 * Drives the list of a product's versions and the publish, edit, set-current and delete actions on
 * it, each going through IProductDirectoryService for the product in ProductId. Each action that
 * opens dialogs builds them from injected factories, themes them and sets their owner to
 * HostWindow, then reloads through RefreshAsync on success; RefreshAsync keeps the selection by
 * id. Edit and delete are enabled only for versions with no subscriptions, and set-current only
 * for a version that is not current. Outcomes and errors end up as text in StatusMessage; only
 * InvalidOperationException is caught and turned into a message.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Shared.Platform;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

/// <summary>
/// Bir urunun tum versiyonlarini listeleyen diyalogun ViewModel'i; buradan "Versiyon Yayinla" akisi
/// baslatilir.
/// </summary>
public sealed class ProductVersionsViewModel : ViewModelBase
{
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Each factory is invoked at every opening, and the resulting window's DataContext is cast to
    /// its matching view model type.
    /// </summary>
    private readonly Func<ProductVersionPublishDialog> publishDialogFactory;
    private readonly Func<ProductVersionEditDialog> editDialogFactory;
    private readonly Func<ProductVersionDeleteDialog> deleteDialogFactory;
    private readonly Func<ProductSaveConfirmationDialog> saveConfirmationDialogFactory;
    private readonly WindowThemeManager themeManager;
    private ProductVersionRow? selectedVersion;
    private bool hasVersions;
    private string statusMessage = string.Empty;

    public ProductVersionsViewModel(
        IProductDirectoryService productDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<ProductVersionPublishDialog> publishDialogFactory,
        Func<ProductVersionEditDialog> editDialogFactory,
        Func<ProductVersionDeleteDialog> deleteDialogFactory,
        Func<ProductSaveConfirmationDialog> saveConfirmationDialogFactory,
        WindowThemeManager themeManager)
    {
        this.productDirectoryService = productDirectoryService;
        this.sessionStore = sessionStore;
        this.publishDialogFactory = publishDialogFactory;
        this.editDialogFactory = editDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.saveConfirmationDialogFactory = saveConfirmationDialogFactory;
        this.themeManager = themeManager;
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        PublishCommand = new AsyncRelayCommand(PublishAsync);
        // Edit and delete stay disabled while any subscription counts against the version, and
        // also when nothing is selected.
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedVersion is not null && SelectedVersion.SubscriptionCount == 0);
        // Marking as current is offered only for a selected version that is not already current.
        SetCurrentCommand = new AsyncRelayCommand(SetCurrentAsync, () => SelectedVersion is not null && !SelectedVersion.IsCurrent);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedVersion is not null && SelectedVersion.SubscriptionCount == 0);
    }

    /// <summary>Versiyonlari listelenen urunun uuid'si; <see cref="RefreshAsync"/> icin zorunludur.</summary>
    public Guid ProductId { get; set; }

    private string productName = string.Empty;

    /// <summary>Uygulamanin (urunun) adi; baslikta gosterilir.</summary>
    public string ProductName
    {
        get => productName;
        set
        {
            if (SetProperty(ref productName, value))
            {
                OnPropertyChanged(nameof(HeaderText));
            }
        }
    }

    /// <summary>Diyalog penceresinin basligi ("'<u>' uygulamasinin versiyonlari").</summary>
    public string HeaderText => $"'{ProductName}' uygulamasının versiyonları";

    /// <summary>
    /// Listeyi gosteren pencere; buradan acilan tum alt diyaloglar bu pencereyi <c>Owner</c> olarak alir.
    /// </summary>
    public System.Windows.Window? HostWindow { get; set; }

    /// <summary>Listede en az bir versiyon var mi.</summary>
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

    public bool HasNoVersions => !HasVersions;

    public ObservableCollection<ProductVersionRow> Versions { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand PublishCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand SetCurrentCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public ProductVersionRow? SelectedVersion
    {
        get => selectedVersion;
        set
        {
            // Command availability depends on the selection, so the three commands are told to
            // re-query CanExecute on every change.
            if (SetProperty(ref selectedVersion, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                SetCurrentCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>Son islemin sonucu ("Versiyon yayinlandi", vb.) ya da hata metni.</summary>
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Versiyonlar yükleniyor...";

        try
        {
            // ConfigureAwait(true) resumes on the UI context, which the following Versions and
            // property updates need because they feed bound controls.
            var rows = await productDirectoryService.ListVersionsAsync(ProductId, cancellationToken).ConfigureAwait(true);

            // Matching by VersionId rather than by object reference lets the selection survive a
            // reload. If that id no longer exists, SelectedVersion becomes null.
            var previouslySelectedId = SelectedVersion?.VersionId;
            Versions.Clear();
            foreach (var row in rows)
            {
                Versions.Add(row);
            }

            SelectedVersion = Versions.FirstOrDefault(v => v.VersionId == previouslySelectedId);
            // HasVersions drives the empty-list state. For example, zero rows gives the
            // no-versions message and three rows give "3 versiyon.".
            HasVersions = Versions.Count > 0;
            StatusMessage = Versions.Count == 0
                ? "Bu uygulama için henüz bir versiyon yayınlanmadı."
                : $"{Versions.Count} versiyon.";
        }
        catch (InvalidOperationException ex)
        {
            // If the exception came from ListVersionsAsync, the old rows are still shown, because
            // Clear had not run yet.
            StatusMessage = ex.Message;
        }
    }

    private async Task PublishAsync(CancellationToken cancellationToken)
    {
        // The publish view model is prepared before showing: its title comes from ProductName and,
        // when possible, the number field gets a suggested next value.
        var dialog = publishDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // Owner falls back to the main window when no host is set, and stays null when there is no
        // current application.
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var publishVm = (ProductVersionPublishViewModel)dialog.DataContext;
        publishVm.ProductName = ProductName;

        // The suggestion is based on the current version, or else on the one with the latest
        // ReleasedAtUtc. With an empty list, no suggestion is made and the number starts blank.
        var latestVersion = Versions.FirstOrDefault(v => v.IsCurrent)
            ?? Versions.OrderByDescending(v => v.ReleasedAtUtc).FirstOrDefault();
        // For example, a current 2.3.9 prefills 2.3.10, while 2.3 or 2.3.9-rc leaves the field
        // empty.
        if (latestVersion is not null && TryComputeNextVersionSuggestion(latestVersion.VersionNumber, out var suggestion))
        {
            publishVm.VersionNumber = suggestion;
        }

        // ShowDialog returns false or null when the window closes without confirming, and both
        // cancel.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Versiyon yayınlama iptal edildi.";
            return;
        }

        // When MarkAsCurrent is set, " ve GÜNCEL olarak işaretlenecek" is inserted before the
        // final period of the question.
        var question = $"'{ProductName}' için '{publishVm.VersionNumber}' versiyonu yayınlanacak"
            + (publishVm.MarkAsCurrent ? " ve GÜNCEL olarak işaretlenecek" : string.Empty) + ".";
        // A second, generic confirmation follows the publish dialog. Declining it cancels without
        // calling the service.
        if (!ConfirmSave("Versiyon Yayınlamayı Onayla", question))
        {
            StatusMessage = "Versiyon yayınlama iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Versiyon yayınlanıyor...";
            // The service receives the values the publish view model held when its dialog closed.
            await productDirectoryService
                .PublishVersionAsync(ProductId, publishVm.VersionNumber, publishVm.ReleaseNotes, publishVm.MarkAsCurrent, cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Versiyon yayınlandı.";
            // Reloads after success so the new row and any change in which version is current
            // appear, while the selection is kept by id.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Son versiyonun (guncel olani, yoksa en yeni yayinlanmis olani) numarasindaki son bileseni
    /// bir artirarak bir sonraki numarayi onerir; numara "x.y.z" bicimde degilse (ornegin
    /// "1.2" ya da prerelease'li "1.2.3-beta" gibi) hic oneri uretilmez.
    /// </summary>
    private static bool TryComputeNextVersionSuggestion(string currentVersionNumber, out string suggestedVersionNumber)
    {
        // The trimmed input must be exactly three dot-separated digit groups. NumberStyles.None
        // allows digits only, and a group too large for int fails to parse, which gives no
        // suggestion.
        var match = Regex.Match(currentVersionNumber.Trim(), @"^(\d+)\.(\d+)\.(\d+)$");
        if (!match.Success
            || !int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var major)
            || !int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var minor)
            || !int.TryParse(match.Groups[3].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var patch))
        {
            suggestedVersionNumber = string.Empty;
            return false;
        }

        // Only the last group is raised; major and minor stay. So 1.9.9 becomes 1.9.10, and
        // because parsing drops leading zeros, 1.02.03 becomes 1.2.4.
        suggestedVersionNumber = $"{major}.{minor}.{patch + 1}";
        return true;
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedVersion is null)
        {
            return;
        }

        // The selected row is captured once, so the later awaited steps use the version chosen
        // when the command began.
        var versionToEdit = SelectedVersion;
        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var editVm = (ProductVersionEditViewModel)dialog.DataContext;
        editVm.ProductName = ProductName;
        editVm.LoadFrom(versionToEdit);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Versiyon düzenleme iptal edildi.";
            return;
        }

        var question = $"'{ProductName}' uygulamasının versiyonu '{editVm.VersionNumber}' olarak güncellenecek.";
        if (!ConfirmSave("Versiyon Güncellemeyi Onayla", question))
        {
            StatusMessage = "Versiyon düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Versiyon güncelleniyor...";
            await productDirectoryService
                .UpdateVersionAsync(ProductId, Guid.Parse(versionToEdit.VersionId), editVm.VersionNumber, editVm.ReleaseNotes, CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Versiyon güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Unlike the other actions, this one opens no dialog: the selected version is marked current
    /// straight away.
    /// </summary>
    private async Task SetCurrentAsync(CancellationToken cancellationToken)
    {
        if (SelectedVersion is null)
        {
            return;
        }

        var versionToSet = SelectedVersion;
        try
        {
            StatusMessage = "Güncel versiyon işaretleniyor...";
            await productDirectoryService
                .SetCurrentVersionAsync(ProductId, Guid.Parse(versionToSet.VersionId), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Güncel versiyon güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Secili versiyonu kullanicidan teyit alindiktan sonra <c>DeleteVersionAsync</c> ile kalici
    /// olarak siler.
    /// </summary>
    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedVersion is null)
        {
            return;
        }

        var versionToDelete = SelectedVersion;
        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var deleteVm = (ProductVersionDeleteViewModel)dialog.DataContext;
        deleteVm.VersionNumber = versionToDelete.VersionNumber;

        // The delete dialog is the only confirmation here; ConfirmSave is not used for deletion.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Versiyon siliniyor...";
            await productDirectoryService.DeleteVersionAsync(ProductId, Guid.Parse(versionToDelete.VersionId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Versiyon silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>
    /// Shared yes/no step for publish and edit. Only an explicit true dialog result counts as
    /// consent, so closing the window declines.
    /// </summary>
    private bool ConfirmSave(string headerText, string message)
    {
        var dialog = saveConfirmationDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        var confirmationVm = (ProductSaveConfirmationViewModel)dialog.DataContext;
        confirmationVm.HeaderText = headerText;
        confirmationVm.Message = message;
        return dialog.ShowDialog() == true;
    }

    /// <summary>
    /// Falls back to Guid.Empty when no session is current, and that value is passed to the service
    /// calls unchanged.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

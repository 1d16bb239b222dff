/*
 * Loads tenant user rows from the directory service into a private master list, then copies a
 * search-filtered subset into the bound Users collection that the grid and CSV export read.
 * Activation, suspension and role changes act on the selected row. Each one asks for confirmation
 * through a dialog or message box, calls the directory service with the signed-in platform user's
 * id, and then reloads through RefreshAsync so the rows show the new server state. Command
 * availability is re-evaluated whenever SelectedUser, SearchText or the filtered list changes.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Microsoft.Win32;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.TenantUsers;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.MessageBox.Ui;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Kiracı kullanıcı hesaplarının arandığı, askıya alınıp tekrar aktif yapıldığı
/// ve Yönetici/Kullanıcı rolünün değiştirildiği ekranın durumu.
/// Durum <see cref="TenantUserRow.IsActive"/>, rol <see cref="TenantUserRow.IsTenantAdmin"/>
/// üzerinden gösterilir ve buna karşılık gelen eylemler sunulur.
/// </summary>
public sealed class TenantUsersViewModel : ViewModelBase
{
    private readonly ITenantUserDirectoryService userDirectoryService;
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// The factory is called once per status change, so each confirmation uses a fresh dialog
    /// window, because a closed WPF window cannot be shown again.
    /// </summary>
    private readonly Func<TenantUserSuspendDialog> userSuspendDialogFactory;
    private readonly WindowThemeManager themeManager;

    /// <summary>
    /// Holds the unfiltered result of the last successful load. ApplyFilter derives Users from it,
    /// and the status text compares the two counts.
    /// </summary>
    private readonly List<TenantUserRow> allUsers = new();
    private bool hasItems;
    private string statusMessage = "Kullanıcılar henüz yüklenmedi.";
    private TenantUserRow? selectedUser;
    private string searchText = string.Empty;

    public ObservableCollection<TenantUserRow> Users { get; } = new();

    public TenantUsersViewModel(
        ITenantUserDirectoryService userDirectoryService,
        ISubscriptionDirectoryService subscriptionDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<TenantUserSuspendDialog> userSuspendDialogFactory,
        WindowThemeManager themeManager)
    {
        this.userDirectoryService = userDirectoryService;
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.sessionStore = sessionStore;
        this.userSuspendDialogFactory = userSuspendDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Each predicate offers only the transition away from the row's current state; for
        // example, an active row enables Deactivate but not Activate. The predicates read
        // SelectedUser, which is why its setter raises CanExecuteChanged on all four commands.
        ActivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(targetIsActive: true, ct),
            () => SelectedUser is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(targetIsActive: false, ct),
            () => SelectedUser is { IsActive: true });
        PromoteToAdminCommand = new AsyncRelayCommand(
            ct => ChangeRoleAsync(targetIsTenantAdmin: true, ct),
            () => SelectedUser is { IsTenantAdmin: false });
        DemoteFromAdminCommand = new AsyncRelayCommand(
            ct => ChangeRoleAsync(targetIsTenantAdmin: false, ct),
            () => SelectedUser is { IsTenantAdmin: true });
        // Search is disabled for blank text, so clearing the box does not by itself restore the
        // full list. RefreshAsync reapplies whatever text is present.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // Availability follows the filtered Users count, which ApplyFilter re-announces after
        // rebuilding the list.
        ExportCommand = new RelayCommand(Export, () => Users.Count > 0);
    }

    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand ActivateCommand { get; }
    public AsyncRelayCommand DeactivateCommand { get; }
    public AsyncRelayCommand PromoteToAdminCommand { get; }
    public AsyncRelayCommand DemoteFromAdminCommand { get; }
    public RelayCommand SearchCommand { get; }
    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            // CanExecuteChanged is raised only when SetProperty reports an actual change.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public TenantUserRow? SelectedUser
    {
        get => selectedUser;
        set
        {
            if (SetProperty(ref selectedUser, value))
            {
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                PromoteToAdminCommand.RaiseCanExecuteChanged();
                DemoteFromAdminCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public bool HasItems
    {
        get => hasItems;
        // Reflects allUsers rather than the filtered list, so a search with no matches still
        // reports that items exist.
        private set => SetProperty(ref hasItems, value);
    }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    /// <summary>
    /// When the service throws InvalidOperationException, its message becomes the status and the
    /// cached rows stay as they were. Other exceptions propagate to the caller.
    /// ConfigureAwait(true) keeps the continuation on the UI thread that owns the bound collection.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kullanıcılar yükleniyor...";
        try
        {
            var items = await userDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            // The cache is cleared only after the await succeeds, so a failed load never empties
            // the grid.
            allUsers.Clear();
            allUsers.AddRange(items);
            ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // The term is trimmed, so " ali " matches a FullName of "Ali Veli".
        string? term = SearchText?.Trim();
        IEnumerable<TenantUserRow> filtered = allUsers;
        if (!string.IsNullOrWhiteSpace(term))
        {
            // A row is kept if any of the four fields contains the term, compared
            // case-insensitively as an ordinal substring.
            filtered = allUsers.Where(u =>
                u.FullName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || u.Email.Contains(term, StringComparison.OrdinalIgnoreCase)
                || u.TenantTitle.Contains(term, StringComparison.OrdinalIgnoreCase)
                || u.UserId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Selection is restored by UserId because a reload brings in new row instances. If the
        // user is no longer in the filtered list, SelectedUser becomes null, and that also
        // refreshes the four action commands.
        string? previouslySelectedId = SelectedUser?.UserId;
        Users.Clear();
        foreach (TenantUserRow user in filtered)
        {
            Users.Add(user);
        }

        SelectedUser = Users.FirstOrDefault(u => u.UserId == previouslySelectedId);

        HasItems = allUsers.Count > 0;
        // For example, with 10 users loaded and 3 matching the search, the text reads "3 / 10
        // kullanıcı (filtrelendi)."
        StatusMessage = allUsers.Count == 0
            ? "Henüz kullanıcı yok."
            : Users.Count == allUsers.Count
                ? $"{allUsers.Count} kullanıcı."
                : $"{Users.Count} / {allUsers.Count} kullanıcı (filtrelendi).";
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedUser is null) return;
        // The row is captured locally because the awaits and the final reload below can replace
        // SelectedUser.
        TenantUserRow user = SelectedUser;

        // Zaten istenilen durumdaysa pencere açmaya gerek kalmadan
        // (ör. çift tıklama/yarışlamada ikinci kez Aktif yap denmesi)
        // boş bir onay penceresi göstermek yerine sadece bilgi mesajı verilir.
        if (user.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu kullanıcı zaten aktif." : "Bu kullanıcı zaten pasif.";
            return;
        }

        TenantUserSuspendDialog dialog = userSuspendDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // Owner is null when there is no current application or main window.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        // The factory must supply a dialog whose DataContext is a TenantUserSuspendViewModel,
        // otherwise this cast throws.
        var dialogViewModel = (TenantUserSuspendViewModel)dialog.DataContext;
        dialogViewModel.FullName = user.FullName;
        dialogViewModel.TenantId = user.TenantId;
        dialogViewModel.TargetIsActive = targetIsActive;

        // Aktif yapılırken yalnızca aynı kiracının, kullanıcı limiti tanımlı
        // ve durumu aktif olan abonelikleri seçilebilir.
        if (targetIsActive)
        {
            try
            {
                IReadOnlyList<SubscriptionRow> subscriptions = await subscriptionDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
                // For example, a subscription of another tenant, one with a null UserLimit, or one
                // whose Status is not exactly "Active" is left out. Subscription options are only
                // loaded for activation.
                dialogViewModel.SubscriptionOptions = subscriptions
                    .Where(s => s.TenantId == user.TenantId
                        && s.UserLimit is not null
                        && s.Status == "Active")
                    .ToList();
            }
            catch (InvalidOperationException)
            {
                // Abonelik listesi alınamazsa liste boş gelir;
                // aktifleştirme yine de yapılabilir, sadece bağlantı seçilemez.
                dialogViewModel.SubscriptionOptions = Array.Empty<SubscriptionRow>();
            }
        }

        // ShowDialog returns bool?, so both false and null count as cancellation.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Kullanıcı aktif yapılıyor..." : "Kullanıcı pasif yapılıyor...";
            // The subscription id is sent as null when none was chosen, which always happens on
            // deactivation because no options are loaded there.
            await userDirectoryService.ChangeStatusAsync(
                Guid.Parse(user.UserId),
                targetIsActive,
                dialogViewModel.SelectedReason.Value,
                dialogViewModel.Note,
                CurrentPlatformUserId(),
                dialogViewModel.SelectedSubscription is null
                    ? null
                    : Guid.Parse(dialogViewModel.SelectedSubscription.SubscriptionId),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Kullanıcı aktif yapıldı." : "Kullanıcı pasif yapıldı.";
            // RefreshAsync handles its own InvalidOperationException, so a failed reload replaces
            // the success message with the error text.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task ChangeRoleAsync(bool targetIsTenantAdmin, CancellationToken cancellationToken)
    {
        if (SelectedUser is null) return;
        TenantUserRow user = SelectedUser;

        // Zaten istenilen rolde ise pencere açmaya gerek kalmadan bilgi mesajı (çift tıklama/yarışlama).
        if (user.IsTenantAdmin == targetIsTenantAdmin)
        {
            StatusMessage = targetIsTenantAdmin ? "Bu kullanıcı zaten Yönetici." : "Bu kullanıcı zaten normal Kullanıcı.";
            return;
        }

        // The promotion text warns that another admin of the same tenant will be demoted
        // automatically.
        var confirmMessage = targetIsTenantAdmin
            ? $"{user.FullName} ({user.TenantTitle}) Yönetici yapılacak.\n\nBu kiracının BAŞKA bir Yöneticisi varsa, \"bir kiracının tek yöneticisi olmak zorunda\"\nkuralı gereği o kullanıcı otomatik olarak Kullanıcı'ya düşürülecektir.\n\nDevam edilsin mi?"
            : $"{user.FullName} ({user.TenantTitle}) normal Kullanıcı yapılacak ve Yöneticilik yetkisi\nkaldırılacak.\n\nDevam edilsin mi?";
        var confirmed = AppMessageBox.Show(
            confirmMessage,
            targetIsTenantAdmin ? "Yönetici Yap" : "Kullanıcı Yap",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning) == MessageBoxResult.Yes;
        if (!confirmed)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = targetIsTenantAdmin ? "Yönetici yapılıyor..." : "Kullanıcı yapılıyor...";
            // Passes the row's Version as loaded. The returned name is the user who was demoted,
            // or null/blank when nobody was.
            string? demoted = await userDirectoryService.ChangeRoleAsync(
                Guid.Parse(user.UserId),
                user.FullName,
                user.Email,
                targetIsTenantAdmin,
                user.Version,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            // For example, promoting A while B was admin gives "A Yönetici yapıldı. B otomatik
            // olarak Kullanıcı'ya düşürüldü."
            StatusMessage = targetIsTenantAdmin
                ? string.IsNullOrWhiteSpace(demoted)
                    ? user.FullName + " Yönetici yapıldı."
                    : user.FullName + " Yönetici yapıldı. " + demoted + " otomatik olarak Kullanıcı'ya düşürüldü."
                : user.FullName + " Kullanıcı yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private void Export()
    {
        // This repeats the command's predicate, so a direct call on an empty list does nothing.
        if (Users.Count == 0) return;
        var dialog = new SaveFileDialog
        {
            Title = "Kullanıcıları Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"kiraci-kullanicilari-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };
        if (dialog.ShowDialog() != true) return;

        try
        {
            // The file is overwritten, not appended, and Encoding.UTF8 writes a byte order mark at
            // the start.
            using var writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8);
            writer.WriteLine("Durum;Kiraci;AdSoyad;Eposta;Telefon;Rol;KullaniciId");
            // Only the currently filtered rows are exported, in their displayed order.
            foreach (TenantUserRow user in Users)
            {
                writer.WriteLine(string.Join(';',
                    CsvField(user.StatusText),
                    CsvField(user.TenantTitle),
                    CsvField(user.FullName),
                    CsvField(user.Email),
                    CsvField(user.Phone ?? string.Empty),
                    CsvField(user.RoleText),
                    CsvField(user.UserId)));
            }

            StatusMessage = $"{Users.Count} kullanıcı dışa aktarıldı.";
        }
        catch (Exception ioException) when (ioException is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + ioException.Message;
        }
    }

    /// <summary>
    /// A field containing a semicolon, quote or newline is wrapped in quotes with inner quotes
    /// doubled, so a"b becomes "a""b" and x;y becomes "x;y". Other fields are returned unchanged.
    /// </summary>
    private static string CsvField(string value)
    {
        if (value.Contains(';') || value.Contains('"') || value.Contains('\n'))
        {
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        }

        return value;
    }

    private Guid CurrentPlatformUserId()
    {
        // Returns Guid.Empty when no session is stored, and that value is what the directory calls
        // receive.
        return sessionStore.Current?.UserId ?? Guid.Empty;
    }
}

/*
 * Backs a WPF screen that lists platform users and lets the operator refresh, add, edit, activate,
 * deactivate and delete them through the user directory service. The add, edit and delete commands
 * open a themed modal dialog owned by the main window and then call the service; status changes
 * call the service directly. After a successful call, each of these commands reloads the list
 * through RefreshAsync, so the rows and the cached count of active administrators match the
 * service. SelectedUser drives command availability, and InvalidOperationException failures are
 * shown in StatusMessage instead of being rethrown.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.PlatformUsers;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class PlatformUsersViewModel : ViewModelBase
{
    private readonly IPlatformUserDirectoryService userDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<PlatformUserEditDialog> editDialogFactory;
    private readonly Func<PlatformUserDeleteDialog> deleteDialogFactory;
    private readonly WindowThemeManager themeManager;

    private bool hasItems;
    private PlatformUserRow? selectedUser;
    /// <summary>
    /// Recomputed only in RefreshAsync and read by CanDeactivateOrDelete to block removing the last
    /// active administrator.
    /// </summary>
    private int activeAdministratorCount;
    private string statusMessage = "Platform kullanıcıları henüz yüklenmedi.";

    /// <summary>
    /// Cleared and refilled in place, so bindings keep the same collection instance across
    /// refreshes.
    /// </summary>
    public ObservableCollection<PlatformUserRow> Users { get; } = new();

    public PlatformUsersViewModel(
        IPlatformUserDirectoryService userDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<PlatformUserEditDialog> editDialogFactory,
        Func<PlatformUserDeleteDialog> deleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.userDirectoryService = userDirectoryService;
        this.sessionStore = sessionStore;
        this.editDialogFactory = editDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedUser is not null);
        // Activation is offered only for a selected user that is currently inactive.
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(true, ct), () => SelectedUser is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(false, ct), () => CanDeactivateOrDelete(SelectedUser));
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => CanDeactivateOrDelete(SelectedUser));
    }

    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand AddCommand { get; }
    public AsyncRelayCommand EditCommand { get; }
    public AsyncRelayCommand ActivateCommand { get; }
    public AsyncRelayCommand DeactivateCommand { get; }
    public AsyncRelayCommand DeleteCommand { get; }

    public PlatformUserRow? SelectedUser
    {
        get => selectedUser;
        set
        {
            // SetProperty reports a change only when the value differs, and only then are the four
            // selection-bound commands asked to re-evaluate CanExecute.
            if (SetProperty(ref selectedUser, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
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

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Platform kullanıcıları yükleniyor...";

        try
        {
            // ConfigureAwait(true) resumes on the captured UI context, so Users and the bound
            // properties below are changed on that thread.
            var users = await userDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);

            // The selection is remembered by UserId before the list is rebuilt, so it can be
            // restored by id rather than by the old row object.
            var previouslySelectedId = SelectedUser?.UserId;

            Users.Clear();
            foreach (var row in users)
            {
                Users.Add(row);
            }

            // This must run before SelectedUser is reassigned below, because that assignment
            // raises CanExecuteChanged and the deactivate and delete predicates read this count.
            activeAdministratorCount = Users.Count(u => u.IsAdministrator && u.IsActive);

            HasItems = Users.Count > 0;
            StatusMessage = HasItems ? $"{Users.Count} platform kullanıcısı." : "Henüz platform kullanıcısı yok.";
            // If the previously selected user is gone, for example after a delete, FirstOrDefault
            // yields null and the selection-bound commands become disabled.
            SelectedUser = Users.FirstOrDefault(u => u.UserId == previouslySelectedId);
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is handled, so other exceptions, including
            // cancellation, propagate to the command.
            StatusMessage = ex.Message;
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // Owner stays null when there is no current Application.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        // The cast assumes the dialog's DataContext is a PlatformUserEditViewModel; any other type
        // throws InvalidCastException.
        var editVm = (PlatformUserEditViewModel)dialog.DataContext;
        editVm.DialogTitle = "Yeni Platform Kullanıcısı";
        editVm.IsEmailEditable = true;
        editVm.IsPasswordVisible = true;

        // ShowDialog returns a nullable bool, and both false and null count as cancellation.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Platform kullanıcısı ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Platform kullanıcısı oluşturuluyor...";
            await userDirectoryService.CreateAsync(editVm.ToRequest(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Platform kullanıcısı oluşturuldu.";
            // The refresh runs only after a successful create, and RefreshAsync handles its own
            // InvalidOperationException.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedUser is null)
        {
            return;
        }

        // The row is captured so that the update targets the user that was loaded into the dialog,
        // even if SelectedUser changes while it is open.
        var original = SelectedUser;

        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var editVm = (PlatformUserEditViewModel)dialog.DataContext;
        editVm.DialogTitle = "Platform Kullanıcısını Düzelt";
        // While editing, the email cannot be changed and the password field is hidden.
        editVm.IsEmailEditable = false;
        editVm.IsPasswordVisible = false;
        editVm.LoadFrom(original);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Platform kullanıcısı düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Platform kullanıcısı güncelleniyor...";
            // Guid.Parse throws FormatException for a non-GUID UserId, and this catch block does
            // not handle it.
            await userDirectoryService.UpdateAsync(Guid.Parse(original.UserId), editVm.ToRequest(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Platform kullanıcısı güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedUser is null)
        {
            return;
        }

        var user = SelectedUser;

        // The deactivate predicate does not check IsActive, so this guard is what handles
        // deactivating an already inactive user.
        if (user.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu kullanıcı zaten aktif." : "Bu kullanıcı zaten pasif.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Kullanıcı aktif yapılıyor..." : "Kullanıcı pasif yapılıyor...";
            await userDirectoryService.ChangeStatusAsync(Guid.Parse(user.UserId), targetIsActive, cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Kullanıcı aktif yapıldı." : "Kullanıcı pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedUser is null)
        {
            return;
        }

        var user = SelectedUser;

        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var deleteVm = (PlatformUserDeleteViewModel)dialog.DataContext;
        // The confirmation dialog receives only the display name, while the delete call below uses
        // the captured UserId.
        deleteVm.UserDisplayName = user.DisplayName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Platform kullanıcısı siliniyor...";
            await userDirectoryService.DeleteAsync(Guid.Parse(user.UserId), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Platform kullanıcısı silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private bool CanDeactivateOrDelete(PlatformUserRow? user)
    {
        // Shared by the deactivate and delete commands, so both are enabled or disabled together
        // for a given row.
        if (user is null)
        {
            return false;
        }

        // No self-action: cannot deactivate or delete own account.
        if (Guid.TryParse(user.UserId, out var userId) && userId == CurrentPlatformUserId())
        {
            // A UserId that does not parse as a GUID skips this self-check instead of disabling
            // the command.
            return false;
        }

        // Last active administrator guard.
        if (user.IsAdministrator && user.IsActive && activeAdministratorCount <= 1)
        {
            // With admin A active and admin B inactive, the count is 1, so A is blocked here while
            // B passes because it is not active.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Falls back to Guid.Empty when no session is current.
    /// </summary>
    private Guid CurrentPlatformUserId()
        => sessionStore.Current?.UserId ?? Guid.Empty;
}

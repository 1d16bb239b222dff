/*
 * Drives the district list window for one province. The caller sets ProvinceId and ProvinceName.
 * RefreshAsync loads that province's districts into Districts and restores the selection by id.
 * Each command either opens a modal dialog or calls the directory service directly. Every
 * successful change is followed by a refresh. Progress, counts, cancellations and caught
 * InvalidOperationException messages all go to the single StatusMessage line. Add, edit, status
 * change and delete each send the session user's id, or Guid.Empty when there is no session.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

/// <summary>
/// İlçe listesi dialog'unun ViewModel'i: ekle/düzelt/pasif/aktif/sil + yenile,
/// altta durum satırı.
/// </summary>
public sealed class DistrictsViewModel : ViewModelBase
{
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// A factory gives a fresh dialog for each operation. The dialog's DataContext is later cast to
    /// the matching view model type, so a dialog built with another DataContext throws
    /// InvalidCastException.
    /// </summary>
    private readonly Func<DistrictEditDialog> districtEditDialogFactory;
    private readonly Func<DistrictDeleteDialog> districtDeleteDialogFactory;
    private readonly WindowThemeManager themeManager;

    private DistrictRow? selectedDistrict;
    private bool hasDistricts;
    private string statusMessage = string.Empty;

    /// <summary>Çağıran set eder: başlık için il ismi.</summary>
    public string ProvinceName { get; set; } = string.Empty;

    /// <summary>Listelenen ilçeler.</summary>
    public ObservableCollection<DistrictRow> Districts { get; } = new();

    public DistrictsViewModel(
        ICountryDirectoryService countryDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<DistrictEditDialog> districtEditDialogFactory,
        Func<DistrictDeleteDialog> districtDeleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.countryDirectoryService = countryDirectoryService;
        this.sessionStore = sessionStore;
        this.districtEditDialogFactory = districtEditDialogFactory;
        this.districtDeleteDialogFactory = districtDeleteDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        // Edit and Delete need a selection. Activate needs an inactive selection and Deactivate an
        // active one, so at most one of the two status commands is enabled at a time.
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedDistrict is not null);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedDistrict is not null);
        ActivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(true, ct),
            () => SelectedDistrict is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(false, ct),
            () => SelectedDistrict is { IsActive: true });
    }

    /// <summary>Çağıran set eder: hangi ilin ilçelerinin gösterileceği.</summary>
    public Guid ProvinceId { get; set; }

    /// <summary>Dialog başlığı.</summary>
    public string HeaderText => $"'{ProvinceName}' şehrinin/ilinin ilçeleri";

    /// <summary>Ekleme/düzenleme/silme pencerelerinin sahibi olarak kullanılır.</summary>
    public Window? HostWindow { get; set; }

    public bool HasDistricts
    {
        get => hasDistricts;
        // HasNoDistricts has no backing field, so its change is announced here together with
        // HasDistricts.
        private set { if (SetProperty(ref hasDistricts, value)) { OnPropertyChanged(nameof(HasNoDistricts)); } }
    }

    public bool HasNoDistricts => !HasDistricts;

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    /// <summary>Seçili ilçe. Düzenleme, durum değişikliği ve silme seçili ilçe ile
    /// yapılır; seçim yenileme sonrası aynı Id ile tekrar eşlenir.</summary>
    public DistrictRow? SelectedDistrict
    {
        get => selectedDistrict;
        set
        {
            // The four selection-dependent commands are re-queried only when the selection
            // actually changes.
            if (SetProperty(ref selectedDistrict, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>Durum mesajı.</summary>
    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    /// <summary>
    /// Loads active and inactive districts, so a deactivated one can be activated again. Only
    /// InvalidOperationException is caught and shown in the status line; other exceptions propagate
    /// to the caller.
    /// </summary>
    public async System.Threading.Tasks.Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // The loading message stays visible if a non-InvalidOperationException escapes, because
        // only the catch below replaces it.
        StatusMessage = "İlçeler yükleniyor...";
        try
        {
            var districts = await countryDirectoryService
                .ListDistrictsAsync(ProvinceId, onlyActive: false, cancellationToken)
                .ConfigureAwait(true);

            // The id is read before the list is rebuilt. After rebuilding, the selection is
            // matched by DistrictId rather than by object reference.
            var previouslySelectedId = SelectedDistrict?.DistrictId;
            Districts.Clear();
            foreach (var district in districts)
            {
                Districts.Add(district);
            }

            // If nothing was selected, or the old id is no longer listed (for example after
            // deleting it), FirstOrDefault yields null and the selection clears.
            SelectedDistrict = Districts.FirstOrDefault(d => d.DistrictId == previouslySelectedId);
            HasDistricts = Districts.Count > 0;
            // With three rows, for example, the status reads "3 ilçe.".
            StatusMessage = Districts.Count == 0
                ? "Bu şehir/il için henüz bir ilçe tanımlanmadı."
                : $"{Districts.Count} ilçe.";
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async System.Threading.Tasks.Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = districtEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // The dialog takes the current theme and is owned by the list window. It falls back to the
        // application's main window when HostWindow is unset, and the owner stays null if neither
        // exists.
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        var editViewModel = (DistrictEditViewModel)dialog.DataContext;
        // Set before ShowDialog, because the edit dialog copies DialogTitle into its Title on
        // Loaded.
        editViewModel.DialogTitle = "Yeni İlçe";

        // ShowDialog blocks until the dialog closes. Any result other than true, including closing
        // the window, counts as a cancel. The edit dialog returns true only after its own
        // validation passes.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İlçe ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "İlçe oluşturuluyor...";
            // The request is read from the dialog's view model after the dialog closed. The create
            // call and the following refresh share one token.
            await countryDirectoryService
                .CreateDistrictAsync(ProvinceId, editViewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "İlçe oluşturuldu.";
            // The refresh shows the new row. If it throws InvalidOperationException, the same
            // catch replaces the success message with that error.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async System.Threading.Tasks.Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedDistrict is null)
        {
            return;
        }

        // Captured once, so the form contents and the update target are the same row.
        var district = SelectedDistrict;
        var dialog = districtEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        var editViewModel = (DistrictEditViewModel)dialog.DataContext;
        editViewModel.DialogTitle = "İlçeyi Düzelt";
        editViewModel.LoadFrom(district);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İlçe düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "İlçe güncelleniyor...";
            // DistrictId is a string that is parsed here. A value that is not a Guid makes
            // Guid.Parse throw FormatException, which this catch does not handle.
            await countryDirectoryService
                .UpdateDistrictAsync(Guid.Parse(district.DistrictId), editViewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "İlçe güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async System.Threading.Tasks.Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedDistrict is null)
        {
            return;
        }

        var district = SelectedDistrict;
        // If the row already has the target state, only the status message is set and no service
        // call is made. For example, Activate on an active row just reports that it is already
        // active.
        if (district.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu ilçe zaten aktif." : "Bu ilçe zaten pasif.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "İlçe aktif yapılıyor..." : "İlçe pasif yapılıyor...";
            await countryDirectoryService
                .ChangeDistrictStatusAsync(Guid.Parse(district.DistrictId), targetIsActive, CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = targetIsActive ? "İlçe aktif yapıldı." : "İlçe pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async System.Threading.Tasks.Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedDistrict is null)
        {
            return;
        }

        var district = SelectedDistrict;
        var dialog = districtDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        var deleteViewModel = (DistrictDeleteViewModel)dialog.DataContext;
        // Set before ShowDialog so the confirmation header shows this district's name.
        deleteViewModel.DistrictName = district.Name;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "İlçe siliniyor...";
            await countryDirectoryService
                .DeleteDistrictAsync(Guid.Parse(district.DistrictId), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "İlçe silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    /// <summary>Oturumdaki kullanıcının Id'si; oturum yoksa Guid.Empty.</summary>
    private Guid CurrentPlatformUserId()
    {
        // This id travels with every change call as the acting user.
        return sessionStore.Current?.UserId ?? Guid.Empty;
    }
}

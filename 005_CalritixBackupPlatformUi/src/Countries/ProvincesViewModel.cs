/*
 * Manages the provinces of one country for the list dialog. Callers set CountryId and CountryName,
 * then RefreshAsync loads every province, active or not, into Provinces and restores the selection
 * by id. The add, edit, delete and districts commands each open a themed modal dialog owned by
 * HostWindow. Each write calls the country directory service with the current session's user id
 * and then refreshes. Progress and outcomes are reported through StatusMessage, where only
 * InvalidOperationException is caught and shown. Command availability follows SelectedProvince,
 * whose setter re-queries every selection-dependent command.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Countries;

public sealed class ProvincesViewModel : ViewModelBase
{
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// The factories give a fresh dialog for each use, since a closed WPF window cannot be shown
    /// again.
    /// </summary>
    private readonly Func<ProvinceEditDialog> provinceEditDialogFactory;
    private readonly Func<ProvinceDeleteDialog> provinceDeleteDialogFactory;
    private readonly Func<DistrictsDialog> districtsDialogFactory;
    private readonly WindowThemeManager themeManager;
    private ProvinceRow? selectedProvince;
    private bool hasProvinces;
    private string statusMessage = string.Empty;

    public string CountryName { get; set; } = string.Empty;

    public ObservableCollection<ProvinceRow> Provinces { get; } = [];

    public ProvincesViewModel(ICountryDirectoryService countryDirectoryService, IPlatformSessionStore sessionStore, Func<ProvinceEditDialog> provinceEditDialogFactory, Func<ProvinceDeleteDialog> provinceDeleteDialogFactory, Func<DistrictsDialog> districtsDialogFactory, WindowThemeManager themeManager)
    {
        this.countryDirectoryService = countryDirectoryService;
        this.sessionStore = sessionStore;
        this.provinceEditDialogFactory = provinceEditDialogFactory;
        this.provinceDeleteDialogFactory = provinceDeleteDialogFactory;
        this.districtsDialogFactory = districtsDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        // These predicates read SelectedProvince and are re-evaluated only when its setter raises
        // CanExecuteChanged.
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedProvince is not null);
        // BR-0200-41: delete allowed only when the Province has no child Districts.
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedProvince is { DistrictCount: 0 });
        // Activate is offered only for an inactive selection and Deactivate only for an active
        // one, so at most one of the two is enabled at a time.
        ActivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(targetIsActive: true, ct), () => SelectedProvince is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(ct => ChangeStatusAsync(targetIsActive: false, ct), () => SelectedProvince is { IsActive: true });
        ShowDistrictsCommand = new AsyncRelayCommand(ShowDistrictsAsync, () => SelectedProvince is not null);
    }

    public Guid CountryId { get; set; }

    /// <summary>
    /// Computed from CountryName without raising a change notification, so it reflects CountryName
    /// as it was when the view first read it.
    /// </summary>
    public string HeaderText => $"'{CountryName}' ülkesinin şehirleri/illeri";

    /// <summary>
    /// Set by the hosting dialog. When it is null, child dialogs fall back to the application's
    /// main window as owner.
    /// </summary>
    public Window? HostWindow { get; set; }

    public bool HasProvinces
    {
        get => hasProvinces;
        private set
        {
            if (SetProperty(ref hasProvinces, value))
            {
                OnPropertyChanged(nameof(HasNoProvinces));
            }
        }
    }

    public bool HasNoProvinces => !HasProvinces;

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    public AsyncRelayCommand ShowDistrictsCommand { get; }

    public ProvinceRow? SelectedProvince
    {
        get => selectedProvince;
        set
        {
            // SetProperty returns true only on a change; only then do the five selection-dependent
            // commands re-query their availability.
            if (SetProperty(ref selectedProvince, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                ShowDistrictsCommand.RaiseCanExecuteChanged();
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
        StatusMessage = "Şehirler/İller yükleniyor...";
        try
        {
            // Inactive provinces are listed too (as on the countries page), so one made inactive
            // can be activated again.
            IReadOnlyList<ProvinceRow> provinceRows = await countryDirectoryService.ListProvincesAsync(CountryId, onlyActive: false, cancellationToken).ConfigureAwait(true);
            // The id is read before the list is cleared, because the reselection below needs it
            // once the old rows are gone. A province that no longer exists leaves the selection
            // null.
            string? previouslySelectedId = SelectedProvince?.ProvinceId;

            // Clearing and re-adding in place keeps the same collection instance the view is bound
            // to.
            Provinces.Clear();
            foreach (ProvinceRow province in provinceRows)
            {
                Provinces.Add(province);
            }

            // Re-select the previously selected Province (AC-0130-16) against the
            // CURRENT Country's own Province collection.
            SelectedProvince = Provinces.FirstOrDefault(p => p.ProvinceId == previouslySelectedId);
            // HasProvinces raises HasNoProvinces from its setter, so the two flip together.
            HasProvinces = Provinces.Count > 0;
            StatusMessage = Provinces.Count == 0 ? "Bu ülke için henüz bir şehir/il tanımlanmadı." : $"{Provinces.Count} şehir/il.";
        }
        catch (InvalidOperationException exception)
        {
            // Only InvalidOperationException is turned into a status message; other exceptions
            // escape to the caller.
            StatusMessage = exception.Message;
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        ProvinceEditDialog dialog = provinceEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        // HostWindow is null when this view model is used without ProvincesDialog.
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        // The cast assumes the factory-built dialog carries a ProvinceEditViewModel as its
        // DataContext and throws if it does not.
        ProvinceEditViewModel viewModel = (ProvinceEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Şehir/İl";

        // ShowDialog returns false or null when the dialog closes without confirmation, and both
        // count as cancelled.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Şehir/il ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Şehir/il oluşturuluyor...";
            // ToRequest is read after the dialog closes, from the same view model the dialog
            // edited.
            await countryDirectoryService.CreateProvinceAsync(CountryId, viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Şehir/il oluşturuldu.";
            // The refresh keeps the previous selection by id if that province still exists; it
            // does not select the new one.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedProvince is null)
        {
            return;
        }

        // A snapshot of the row keeps the id used below fixed to the province that was opened,
        // even if SelectedProvince changes meanwhile.
        ProvinceRow original = SelectedProvince;

        ProvinceEditDialog dialog = provinceEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        ProvinceEditViewModel viewModel = (ProvinceEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Şehri/İli Düzelt";
        // LoadFrom validates the prefilled values, so the form opens with a correct IsValid state.
        viewModel.LoadFrom(original);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Şehir/il düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Şehir/il güncelleniyor...";
            // Guid.Parse throws FormatException for an id that is not a GUID, and that exception
            // is not caught below.
            await countryDirectoryService.UpdateProvinceAsync(Guid.Parse(original.ProvinceId), viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Şehir/il güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedProvince is null)
        {
            return;
        }

        ProvinceRow original = SelectedProvince;
        // If the row already has the target state, nothing is sent to the service and the status
        // says so.
        if (original.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu şehir/il zaten aktif." : "Bu şehir/il zaten pasif.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Şehir/il aktif yapılıyor..." : "Şehir/il pasif yapılıyor...";
            await countryDirectoryService.ChangeProvinceStatusAsync(Guid.Parse(original.ProvinceId), targetIsActive, CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Şehir/il aktif yapıldı." : "Şehir/il pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedProvince is null)
        {
            return;
        }

        ProvinceRow original = SelectedProvince;

        ProvinceDeleteDialog dialog = provinceDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        ProvinceDeleteViewModel viewModel = (ProvinceDeleteViewModel)dialog.DataContext;
        // Only the name goes to the confirmation dialog; the id stays in the snapshot for the
        // delete call.
        viewModel.ProvinceName = original.Name;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Şehir/il siliniyor...";
            await countryDirectoryService.DeleteProvinceAsync(Guid.Parse(original.ProvinceId), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Şehir/il silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task ShowDistrictsAsync(CancellationToken cancellationToken)
    {
        if (SelectedProvince is null)
        {
            return;
        }

        ProvinceRow original = SelectedProvince;

        DistrictsDialog dialog = districtsDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        DistrictsViewModel viewModel = (DistrictsViewModel)dialog.DataContext;
        // The districts dialog gets the province id as a Guid and its name for display.
        viewModel.ProvinceId = Guid.Parse(original.ProvinceId);
        viewModel.ProvinceName = original.Name;

        // The dialog result is ignored. The refresh runs however the dialog closes, so
        // DistrictCount, and with it Delete availability, reflects district changes made there.
        dialog.ShowDialog();
        await RefreshAsync(cancellationToken).ConfigureAwait(true);
    }

    private Guid CurrentPlatformUserId()
    {
        // Without a current session, Guid.Empty is passed as the acting user id.
        return sessionStore.Current?.UserId ?? Guid.Empty;
    }
}

/*
 * Drives the tenant list screen. RefreshAsync loads every tenant into a private full list, and
 * ApplyFilter copies the rows that match the search text into the bound Tenants collection,
 * restoring the selection by id. The action commands capture the selected row and confirm or
 * gather input through a modal dialog or message box. They then call the tenant directory service
 * and reload on success so the grid shows current data. Country, region and product lists are
 * fetched each time a dialog needs them. Export writes the filtered rows, not the full list, to a
 * semicolon-separated file.
 */
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.Tenants;
using Calritix.Platform.Common.Mvvm;
using Calritix.Platform.MessageBox.Ui;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Kiracılar ekranı: kiracı ekleme/düzenleme, gerekçeyle aktif/pasif yapma, kalıcı silme,
/// uygulama için aktivasyon belgesi üretme ve Aktivasyon Anahtarını yeniden üretme. Her başarılı
/// işlemden sonra liste servisten yeniden yüklenir.
/// </summary>
public sealed class TenantsViewModel : ViewModelBase
{
    private readonly ITenantDirectoryService tenantDirectoryService;
    private readonly IRegionDirectoryService regionDirectoryService;
    private readonly ICountryDirectoryService countryDirectoryService;
    private readonly IProductDirectoryService productDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Every dialog factory is called through CreateOwnedDialog, once per command run.
    /// </summary>
    private readonly Func<TenantEditDialog> tenantEditDialogFactory;
    private readonly Func<TenantDeactivateDialog> tenantDeactivateDialogFactory;
    private readonly Func<TenantHardDeleteDialog> tenantHardDeleteDialogFactory;
    private readonly Func<TenantActivationIssueDialog> tenantActivationIssueDialogFactory;
    private readonly Func<ActivationKeyGeneratedDialog> activationKeyGeneratedDialogFactory;
    private readonly WindowThemeManager themeManager;

    /// <summary>
    /// Unfiltered copy of the last load; Tenants is the filtered view of it.
    /// </summary>
    private readonly List<TenantRow> allTenants = [];
    /// <summary>
    /// Reflects the full list, not the filtered one, so a search with no matches still counts as
    /// having items.
    /// </summary>
    private bool hasItems;
    private string statusMessage = "Kiracılar henüz yüklenmedi.";
    /// <summary>
    /// Starts empty, so ApplyFilter shows every row and the search command starts disabled.
    /// </summary>
    private string searchText = string.Empty;
    private TenantRow? selectedTenant;

    public TenantsViewModel(
        ITenantDirectoryService tenantDirectoryService,
        IRegionDirectoryService regionDirectoryService,
        ICountryDirectoryService countryDirectoryService,
        IProductDirectoryService productDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<TenantEditDialog> tenantEditDialogFactory,
        Func<TenantDeactivateDialog> tenantDeactivateDialogFactory,
        Func<TenantHardDeleteDialog> tenantHardDeleteDialogFactory,
        Func<TenantActivationIssueDialog> tenantActivationIssueDialogFactory,
        Func<ActivationKeyGeneratedDialog> activationKeyGeneratedDialogFactory,
        WindowThemeManager themeManager)
    {
        this.tenantDirectoryService = tenantDirectoryService;
        this.regionDirectoryService = regionDirectoryService;
        this.countryDirectoryService = countryDirectoryService;
        this.productDirectoryService = productDirectoryService;
        this.sessionStore = sessionStore;
        this.tenantEditDialogFactory = tenantEditDialogFactory;
        this.tenantDeactivateDialogFactory = tenantDeactivateDialogFactory;
        this.tenantHardDeleteDialogFactory = tenantHardDeleteDialogFactory;
        this.tenantActivationIssueDialogFactory = tenantActivationIssueDialogFactory;
        this.activationKeyGeneratedDialogFactory = activationKeyGeneratedDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedTenant is not null);
        // Activate is enabled only for an inactive selected tenant and Deactivate only for an
        // active one. Both run ChangeStatusAsync.
        ActivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(targetIsActive: true, ct),
            () => SelectedTenant is { IsActive: false });
        DeactivateCommand = new AsyncRelayCommand(
            ct => ChangeStatusAsync(targetIsActive: false, ct),
            () => SelectedTenant is { IsActive: true });
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedTenant is not null);
        IssueActivationCommand = new AsyncRelayCommand(IssueActivationAsync, () => SelectedTenant is not null);
        RegenerateActivationKeyCommand = new AsyncRelayCommand(RegenerateActivationKeyAsync, () => SelectedTenant is not null);
        // Blank text disables Search, but ApplyFilter also runs after every reload. Clearing the
        // box therefore takes effect on the next refresh.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // Follows the filtered count. ApplyFilter re-raises CanExecuteChanged for it.
        ExportCommand = new RelayCommand(Export, () => Tenants.Count > 0);
    }

    public ObservableCollection<TenantRow> Tenants { get; } = [];

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand ActivateCommand { get; }

    public AsyncRelayCommand DeactivateCommand { get; }

    /// <summary>
    /// Kiracıyı kalıcı olarak siler; başlığın aynen yazılmasıyla onaylanır.
    /// </summary>
    public AsyncRelayCommand DeleteCommand { get; }

    /// <summary>
    /// Seçili kiracıya, seçilen uygulama için aktivasyon belgesi üretir.
    /// </summary>
    public AsyncRelayCommand IssueActivationCommand { get; }

    /// <summary>
    /// Seçili kiracının Aktivasyon Anahtarını yeniden üretir ve gösterir.
    /// </summary>
    public AsyncRelayCommand RegenerateActivationKeyCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            // Typing does not filter. It only enables or disables the search command.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public TenantRow? SelectedTenant
    {
        get => selectedTenant;
        set
        {
            // All six selection-bound commands re-check their guards on each change, including the
            // two that depend on IsActive.
            if (SetProperty(ref selectedTenant, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                ActivateCommand.RaiseCanExecuteChanged();
                DeactivateCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                IssueActivationCommand.RaiseCanExecuteChanged();
                RegenerateActivationKeyCommand.RaiseCanExecuteChanged();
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
    /// The list is replaced only after a successful load; on InvalidOperationException the previous
    /// rows stay on screen and only the status shows the error.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Kiracılar yükleniyor...";
        try
        {
            // ConfigureAwait(true) keeps the bound collection updates on the UI thread.
            IReadOnlyList<TenantRow> items = await tenantDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            // The full copy is replaced before filtering, so the current search text applies to
            // the fresh data.
            allTenants.Clear();
            allTenants.AddRange(items);
            ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // The null check covers a null pushed through the binding. A blank term shows every row.
        string? term = SearchText?.Trim();
        IEnumerable<TenantRow> filtered = allTenants;
        if (!string.IsNullOrWhiteSpace(term))
        {
            // Case-insensitive substring test over title, e-mail, legal name, tax or national id,
            // contact person and id. Null optional fields never match. For example, the term cme
            // matches the title ACME Ltd.
            filtered = allTenants.Where(t =>
                t.Title.Contains(term, StringComparison.OrdinalIgnoreCase)
                || t.ContactEmail.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (t.LegalName?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || (t.TaxOrNationalId?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || (t.ContactPersonName?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || t.TenantId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Rows from a reload are new instances, so the selection is found again by TenantId; the
        // setter then re-evaluates every selection-bound command.
        string? previouslySelectedId = SelectedTenant?.TenantId;
        Tenants.Clear();
        foreach (TenantRow tenant in filtered)
        {
            Tenants.Add(tenant);
        }

        // If the selected tenant is filtered out, the selection becomes null and its commands
        // disable.
        SelectedTenant = Tenants.FirstOrDefault(t => t.TenantId == previouslySelectedId);
        HasItems = allTenants.Count > 0;
        // For example, 12 tenants with 3 matching give 3 / 12 kiracı (filtrelendi), and with all
        // 12 shown the text is 12 kiracı.
        StatusMessage = allTenants.Count == 0
            ? "Henüz kiracı yok."
            : Tenants.Count == allTenants.Count
                ? $"{allTenants.Count} kiracı."
                : $"{Tenants.Count} / {allTenants.Count} kiracı (filtrelendi).";
        // Needed because Tenants.Count changes here and nothing else tells the export command.
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        TenantEditDialog dialog = CreateOwnedDialog(tenantEditDialogFactory);
        var viewModel = (TenantEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Kiracı";
        // The dialog is modal, so the options are loaded before ShowDialog blocks until it closes.
        await FillEditOptionsAsync(viewModel, cancellationToken).ConfigureAwait(true);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Kiracı ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kiracı oluşturuluyor...";
            await tenantDirectoryService.CreateAsync(viewModel.ToRequest(), CurrentPlatformUserId(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kiracı oluşturuldu.";
            // The refresh's count message replaces the created text once loading finishes. The
            // update, status and delete flows behave the same way.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedTenant is null)
        {
            return;
        }

        // Captured before the dialog and the awaits, so a selection change cannot retarget the
        // update; its Version is the one the edit was based on.
        TenantRow tenant = SelectedTenant;
        TenantEditDialog dialog = CreateOwnedDialog(tenantEditDialogFactory);
        var viewModel = (TenantEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Kiracıyı Düzelt";
        // LoadFrom looks the country and region up in the option lists, so they are filled first.
        await FillEditOptionsAsync(viewModel, cancellationToken).ConfigureAwait(true);
        viewModel.LoadFrom(tenant);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Kiracı düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kiracı güncelleniyor...";
            // The id and Version come from the captured row, and the field values come from the
            // dialog.
            await tenantDirectoryService.UpdateAsync(
                Guid.Parse(tenant.TenantId),
                viewModel.ToRequest(),
                tenant.Version,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kiracı güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Inactive countries and regions are listed too, so editing a tenant keeps an assignment that
    /// has since been deactivated. A failed load leaves that list empty; the dialog still opens.
    /// </summary>
    private async Task FillEditOptionsAsync(TenantEditViewModel viewModel, CancellationToken cancellationToken)
    {
        try
        {
            // Each list loads in its own try, so a failed country load does not stop the region
            // load.
            IReadOnlyList<CountryRow> countries = await countryDirectoryService.ListAsync(onlyActive: false, cancellationToken).ConfigureAwait(true);
            // The option list is assigned as a whole, and each string id is parsed to a Guid.
            viewModel.CountryOptions = countries.Select(c => new CountryOption(Guid.Parse(c.CountryId), c.Name)).ToList();
        }
        catch (InvalidOperationException)
        {
            // Ülke listesi alınamazsa CountryOptions boş kalır.
        }

        try
        {
            IReadOnlyList<RegionRow> regions = await regionDirectoryService.ListAsync(onlyActive: false, cancellationToken).ConfigureAwait(true);
            viewModel.RegionOptions = regions.Select(r => new RegionOption(Guid.Parse(r.RegionId), r.Name)).ToList();
        }
        catch (InvalidOperationException)
        {
            // Bölge listesi alınamazsa RegionOptions boş kalır.
        }
    }

    private async Task ChangeStatusAsync(bool targetIsActive, CancellationToken cancellationToken)
    {
        if (SelectedTenant is null)
        {
            return;
        }

        TenantRow tenant = SelectedTenant;
        // The command guards already cover this, but the row may have changed since CanExecute ran.
        if (tenant.IsActive == targetIsActive)
        {
            StatusMessage = targetIsActive ? "Bu kiracı zaten aktif." : "Bu kiracı zaten pasif.";
            return;
        }

        // The same dialog serves both directions, and TargetIsActive tells it which one is being
        // confirmed.
        TenantDeactivateDialog dialog = CreateOwnedDialog(tenantDeactivateDialogFactory);
        var viewModel = (TenantDeactivateViewModel)dialog.DataContext;
        viewModel.TenantTitle = tenant.Title;
        viewModel.TargetIsActive = targetIsActive;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = targetIsActive ? "Kiracı aktif yapılıyor..." : "Kiracı pasif yapılıyor...";
            // The reason and note are read from the dialog after it closed with true, and are sent
            // with the target state.
            await tenantDirectoryService.ChangeStatusAsync(
                Guid.Parse(tenant.TenantId),
                targetIsActive,
                viewModel.SelectedReason.Value,
                viewModel.Note!,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = targetIsActive ? "Kiracı aktif yapıldı." : "Kiracı pasif yapıldı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedTenant is null)
        {
            return;
        }

        TenantRow tenant = SelectedTenant;
        TenantHardDeleteDialog dialog = CreateOwnedDialog(tenantHardDeleteDialogFactory);
        var viewModel = (TenantHardDeleteViewModel)dialog.DataContext;
        // Only the title goes to the dialog. The id stays in the captured row.
        viewModel.Title = tenant.Title;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Kiracı siliniyor...";
            // Unlike the other service calls here, no acting user id is passed.
            await tenantDirectoryService.DeleteAsync(Guid.Parse(tenant.TenantId), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Kiracı kalıcı olarak silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task IssueActivationAsync(CancellationToken cancellationToken)
    {
        if (SelectedTenant is null)
        {
            return;
        }

        TenantRow tenant = SelectedTenant;
        IReadOnlyList<ProductRow> products;
        try
        {
            // Products load before the dialog opens; on failure it is never shown.
            products = await productDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            // The error replaces the status, and the method returns before any dialog is built.
            StatusMessage = exception.Message;
            return;
        }

        TenantActivationIssueDialog dialog = CreateOwnedDialog(tenantActivationIssueDialogFactory);
        var viewModel = (TenantActivationIssueViewModel)dialog.DataContext;
        viewModel.TenantTitle = tenant.Title;
        // Only active products can be issued.
        viewModel.ProductOptions = products
            .Where(p => p.IsActive)
            .Select(p => new ProductOption(Guid.Parse(p.ProductId), p.Name, p.PricingBasis))
            .ToList();

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Aktivasyon üretimi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Aktivasyon belgesi üretiliyor...";
            // The product id comes from the option chosen in the dialog, and that list held only
            // active products.
            TenantActivationIssueResult result = await tenantDirectoryService.IssueActivationAsync(
                Guid.Parse(tenant.TenantId),
                viewModel.SelectedProduct!.ProductId,
                CurrentPlatformUserId(),
                viewModel.Note!,
                cancellationToken).ConfigureAwait(true);
            // If this reload fails, its error text is overwritten by the success message that
            // follows.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            // Set after the refresh, which writes its own count message.
            StatusMessage = $"'{tenant.Title}' için '{viewModel.SelectedProduct.Name}' aktivasyon belgesi üretildi (Belge: {result.ActivationDocumentId}).";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task RegenerateActivationKeyAsync(CancellationToken cancellationToken)
    {
        if (SelectedTenant is null)
        {
            return;
        }

        TenantRow tenant = SelectedTenant;
        // Only an explicit Yes proceeds; No or closing the box counts as cancel.
        var confirmed = AppMessageBox.Show(
            tenant.HasActivationKey
                ? $"'{tenant.Title}' kiracısı için Aktivasyon Anahtarı yeniden üretilecek; mevcut anahtarın yerini alacak.\n\nDevam edilsin mi?"
                : $"'{tenant.Title}' kiracısı için Aktivasyon Anahtarı üretilecek.\n\nDevam edilsin mi?",
            "Aktivasyon Anahtarı",
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning) == MessageBoxResult.Yes;
        if (!confirmed)
        {
            StatusMessage = "İşlem iptal edildi.";
            return;
        }

        TenantActivationKeyRegenerateResult result;
        try
        {
            StatusMessage = "Aktivasyon Anahtarı üretiliyor...";
            // The key is generated before any dialog opens. On failure the method returns without
            // reloading, so the row's key status stays as shown.
            result = await tenantDirectoryService
                .RegenerateActivationKeyAsync(Guid.Parse(tenant.TenantId), CurrentPlatformUserId(), cancellationToken)
                .ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
            return;
        }

        // This dialog only displays the result. Its return value is ignored, and the reload runs
        // however it is closed.
        ActivationKeyGeneratedDialog dialog = CreateOwnedDialog(activationKeyGeneratedDialogFactory);
        var viewModel = (ActivationKeyGeneratedViewModel)dialog.DataContext;
        viewModel.TenantTitle = tenant.Title;
        // The new key is handed to the dialog for display and is not kept in this view model.
        viewModel.ActivationKey = result.ActivationKey;
        viewModel.IssuedAtUtc = result.IssuedAtUtc;
        dialog.ShowDialog();

        // The row's key status changed, so the list is reloaded.
        await RefreshAsync(cancellationToken).ConfigureAwait(true);
        // Set after the reload so the count message does not replace it. A failed reload's error
        // text is overwritten here too.
        StatusMessage = $"'{tenant.Title}' için Aktivasyon Anahtarı üretildi.";
    }

    /// <summary>
    /// Builds a dialog from its factory, themed and owned by the main window.
    /// </summary>
    private T CreateOwnedDialog<T>(Func<T> factory)
        where T : Window
    {
        T dialog = factory();
        themeManager.ApplyCurrent(dialog);
        // An owned window stays above its owner and minimizes with it. Owner is null when there is
        // no current Application.
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        return dialog;
    }

    private void Export()
    {
        // Repeats the CanExecute guard, so a direct call with an empty list does nothing.
        if (Tenants.Count == 0)
        {
            return;
        }

        // The suggested file name carries the current local date in yyyy-MM-dd form.
        var dialog = new SaveFileDialog
        {
            Title = "Kiracıları Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"kiracilar-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };
        // Cancelling the save dialog leaves the status unchanged.
        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // Overwrites the file; Encoding.UTF8 writes a byte order mark for spreadsheet tools.
            using var writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8);
            // The header uses ASCII-only names and the same ';' separator as the rows.
            writer.WriteLine("Durum;Baslik;Tur;VknTc;Eposta;IletisimKisisi;Telefon;Konum;Abonelik;Makine;Kullanici;AktivasyonAnahtari;KiraciId");
            foreach (TenantRow tenant in Tenants)
            {
                // Columns follow the header order. The three counts are written as plain numbers,
                // null optional fields become empty, and text goes through CsvField. For example,
                // a title A;B is written in double quotes.
                writer.WriteLine(string.Join(';',
                    CsvField(tenant.StatusText),
                    CsvField(tenant.Title),
                    CsvField(tenant.EntityTypeText),
                    CsvField(tenant.TaxOrNationalId ?? string.Empty),
                    CsvField(tenant.ContactEmail),
                    CsvField(tenant.ContactPersonName ?? string.Empty),
                    CsvField(tenant.ContactPhone ?? string.Empty),
                    CsvField(tenant.LocationDisplay),
                    tenant.SubscriptionCount,
                    tenant.MachineCount,
                    tenant.UserCount,
                    CsvField(tenant.ActivationKeyStatusDisplay),
                    CsvField(tenant.TenantId)));
            }

            StatusMessage = $"{Tenants.Count} kiracı dışa aktarıldı.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are reported. The using declaration closes the writer
            // either way, and lines already written stay in the file.
            StatusMessage = "Dışa aktarma başarısız: " + exception.Message;
        }
    }

    /// <summary>
    /// A field with ';', '"' or a newline is quoted, with inner quotes doubled.
    /// </summary>
    private static string CsvField(string value) =>
        value.Contains(';') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\""
            : value;

    /// <summary>
    /// Falls back to Guid.Empty when no session is current.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

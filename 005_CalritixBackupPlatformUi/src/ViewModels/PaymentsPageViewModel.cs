/*
 * Backs a payments page. RefreshAsync loads all payments and subscriptions concurrently and caches
 * them in private lists. It rebuilds the tenant and product filter choices, and ApplyFilter
 * projects the cached payments into the bound Payments collection through those filters and the
 * search text. Selecting a row re-queries every row-dependent command and starts a cancellable
 * load of that payment's newest document for preview. Each write command opens a fresh themed
 * modal dialog owned by the main window and seeds its view model. Only when the dialog returns
 * true does it call the payment directory service and then refresh; export writes the visible rows
 * to a semicolon-separated CSV file.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.Subscriptions;
using Calritix.Backup.Application.Platform;
using Calritix.Platform.Common.Mvvm;
using Microsoft.Win32;

namespace Calritix.Backup.Platform.Ui.ViewModels;

public sealed class PaymentsPageViewModel : ViewModelBase
{
    /// <summary>
    /// Unfiltered cache from the last refresh. ApplyFilter always starts from this list, so
    /// Payments is a rebuilt view over it and is never edited directly by the commands.
    /// </summary>
    private readonly List<PaymentRow> allPayments = [];
    /// <summary>
    /// Replaced as a whole on each refresh, and handed to the add dialog so it can offer
    /// subscriptions for the chosen tenant.
    /// </summary>
    private List<SubscriptionRow> allSubscriptions = [];
    /// <summary>
    /// One entry per distinct tenant id found in the subscriptions, sorted by title. It is mirrored
    /// into TenantFilterOptions and passed to the add dialog.
    /// </summary>
    private List<TenantOption> tenantPickerOptions = [];
    private string statusMessage = "Ödemeler henüz yüklenmedi.";
    private string searchText = string.Empty;
    private NamedFilterOption selectedTenantFilter = NamedFilterOption.All;
    private NamedFilterOption selectedProductFilter = NamedFilterOption.All;
    /// <summary>
    /// True only while RefreshAsync rebuilds the filter lists. It stops the filter setters from
    /// re-running ApplyFilter during that rebuild, so the whole rebuild ends in a single
    /// ApplyFilter call.
    /// </summary>
    private bool isBulkUpdating;
    private bool hasItems;
    private PaymentRow? selectedPayment;
    private string previewPlaceholderText = "Bir ödeme seçin.";
    private string? previewSourcePath;
    /// <summary>
    /// Belongs to the preview load now in flight. Each selection change cancels it and installs a
    /// new one, so an older load sees cancellation and stops writing preview state.
    /// </summary>
    private CancellationTokenSource? previewCancellation;
    private readonly IPaymentDirectoryService paymentDirectoryService;
    private readonly ISubscriptionDirectoryService subscriptionDirectoryService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSettingsService platformSettingsService;
    private readonly IStorageServerDirectoryService storageServerDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Each command calls its factory to get a new dialog, because a WPF window cannot be shown
    /// again once ShowDialog has returned and it has closed.
    /// </summary>
    private readonly Func<PaymentAddDialog> paymentAddDialogFactory;
    private readonly Func<PaymentEditDialog> paymentEditDialogFactory;
    private readonly Func<PaymentDeleteDialog> paymentDeleteDialogFactory;
    private readonly Func<PaymentRejectDialog> paymentRejectDialogFactory;
    private readonly Func<PaymentMarkPaidDialog> paymentMarkPaidDialogFactory;
    private readonly Func<PaymentDocumentUploadDialog> paymentDocumentUploadDialogFactory;
    private readonly WindowThemeManager themeManager;

    public PaymentsPageViewModel(
        IPaymentDirectoryService paymentDirectoryService,
        ISubscriptionDirectoryService subscriptionDirectoryService,
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSettingsService platformSettingsService,
        IStorageServerDirectoryService storageServerDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<PaymentAddDialog> paymentAddDialogFactory,
        Func<PaymentEditDialog> paymentEditDialogFactory,
        Func<PaymentDeleteDialog> paymentDeleteDialogFactory,
        Func<PaymentRejectDialog> paymentRejectDialogFactory,
        Func<PaymentMarkPaidDialog> paymentMarkPaidDialogFactory,
        Func<PaymentDocumentUploadDialog> paymentDocumentUploadDialogFactory,
        WindowThemeManager themeManager)
    {
        this.paymentDirectoryService = paymentDirectoryService;
        this.subscriptionDirectoryService = subscriptionDirectoryService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.platformSettingsService = platformSettingsService;
        this.storageServerDirectoryService = storageServerDirectoryService;
        this.sessionStore = sessionStore;
        this.paymentAddDialogFactory = paymentAddDialogFactory;
        this.paymentEditDialogFactory = paymentEditDialogFactory;
        this.paymentDeleteDialogFactory = paymentDeleteDialogFactory;
        this.paymentRejectDialogFactory = paymentRejectDialogFactory;
        this.paymentMarkPaidDialogFactory = paymentMarkPaidDialogFactory;
        this.paymentDocumentUploadDialogFactory = paymentDocumentUploadDialogFactory;
        this.themeManager = themeManager;

        // The can-execute predicates read SelectedPayment, and WPF re-queries them only when
        // CanExecuteChanged is raised. Any new selection-dependent command must therefore also be
        // raised in the SelectedPayment setter.
        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedPayment is { CanEdit: true });
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedPayment is { CanDelete: true });
        MarkPaidCommand = new AsyncRelayCommand(MarkPaidAsync, () => SelectedPayment is { CanMarkPaid: true });
        RejectCommand = new AsyncRelayCommand(RejectAsync, () => SelectedPayment is { CanReject: true });
        UploadDocumentCommand = new AsyncRelayCommand(UploadDocumentAsync, () => SelectedPayment is not null);
        ResendApprovalNotificationCommand = new AsyncRelayCommand(ResendApprovalNotificationAsync, () => SelectedPayment is { CanResendApprovalNotification: true });
        // Search is enabled only for non-blank text, although typing already filters live through
        // the SearchText setter.
        SearchCommand = new RelayCommand(ApplyFilter, () => !string.IsNullOrWhiteSpace(SearchText));
        // Export reads the filtered Payments count, so ApplyFilter raises this command again after
        // every rebuild.
        ExportCommand = new RelayCommand(Export, () => Payments.Count > 0);
    }

    public ObservableCollection<PaymentRow> Payments { get; } = new();

    public ObservableCollection<NamedFilterOption> TenantFilterOptions { get; } = new();

    public ObservableCollection<NamedFilterOption> ProductFilterOptions { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public AsyncRelayCommand EditCommand { get; }

    public AsyncRelayCommand DeleteCommand { get; }

    public AsyncRelayCommand MarkPaidCommand { get; }

    public AsyncRelayCommand RejectCommand { get; }

    public AsyncRelayCommand ResendApprovalNotificationCommand { get; }

    public AsyncRelayCommand UploadDocumentCommand { get; }

    public RelayCommand SearchCommand { get; }

    public RelayCommand ExportCommand { get; }

    public string SearchText
    {
        get => searchText;
        set
        {
            // SetProperty returns true only on an actual change, so assigning the same text
            // neither re-filters nor re-raises the command.
            if (SetProperty(ref searchText, value))
            {
                SearchCommand.RaiseCanExecuteChanged();
                if (!isBulkUpdating)
                {
                    ApplyFilter();
                }
            }
        }
    }

    public NamedFilterOption SelectedTenantFilter
    {
        get => selectedTenantFilter;
        set
        {
            // A null pushed by the binding is coerced to the All option, so ApplyFilter can always
            // read Id without a null check.
            value ??= NamedFilterOption.All;
            if (SetProperty(ref selectedTenantFilter, value) && !isBulkUpdating)
            {
                ApplyFilter();
            }
        }
    }

    public NamedFilterOption SelectedProductFilter
    {
        get => selectedProductFilter;
        set
        {
            value ??= NamedFilterOption.All;
            if (SetProperty(ref selectedProductFilter, value) && !isBulkUpdating)
            {
                ApplyFilter();
            }
        }
    }

    public PaymentRow? SelectedPayment
    {
        get => selectedPayment;
        set
        {
            // The row-dependent commands are re-raised only here, on a real change of selection.
            if (SetProperty(ref selectedPayment, value))
            {
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                MarkPaidCommand.RaiseCanExecuteChanged();
                RejectCommand.RaiseCanExecuteChanged();
                UploadDocumentCommand.RaiseCanExecuteChanged();
                ResendApprovalNotificationCommand.RaiseCanExecuteChanged();
                // The preview load is not awaited. It cancels any earlier load itself, so after
                // rapid selection changes only the last selection's result is shown.
                _ = LoadPreviewForSelectionAsync(value);
            }
        }
    }

    /// <summary>
    /// True when any payment was loaded at all, even if the current filter shows none.
    /// </summary>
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

    public string? PreviewSourcePath
    {
        get => previewSourcePath;
        private set
        {
            if (SetProperty(ref previewSourcePath, value))
            {
                OnPropertyChanged(nameof(HasPreview));
                OnPropertyChanged(nameof(HasNoPreview));
            }
        }
    }

    public string PreviewPlaceholderText
    {
        get => previewPlaceholderText;
        private set => SetProperty(ref previewPlaceholderText, value);
    }

    /// <summary>
    /// Neither preview flag has a backing field; the PreviewSourcePath setter raises their change
    /// notifications.
    /// </summary>
    public bool HasPreview => !string.IsNullOrEmpty(PreviewSourcePath);

    public bool HasNoPreview => !HasPreview;

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Ödemeler yükleniyor...";

        try
        {
            // Both requests are started before either is awaited, so they run concurrently. Result
            // is read only after WhenAll has completed, so it does not block.
            var paymentsTask = paymentDirectoryService.ListAllAsync(cancellationToken);
            var subscriptionsTask = subscriptionDirectoryService.ListAsync(cancellationToken);

            // ConfigureAwait(true) resumes on the UI context, which is required because the code
            // below mutates bound ObservableCollections.
            await Task.WhenAll(paymentsTask, subscriptionsTask).ConfigureAwait(true);

            var payments = paymentsTask.Result;
            var subscriptions = subscriptionsTask.Result;

            // The caches are changed only after both requests succeed. If either request throws,
            // the catch below leaves the previous data and filters in place.
            allPayments.Clear();
            allPayments.AddRange(payments);

            allSubscriptions = subscriptions.ToList();
            // Subscription tenant ids are strings parsed into Guids. DistinctBy keeps the first
            // subscription seen per tenant, so if two subscriptions of one tenant carry different
            // titles, the first title wins.
            tenantPickerOptions = allSubscriptions
                .Select(s => new TenantOption(Guid.Parse(s.TenantId), s.TenantTitle))
                .DistinctBy(t => t.TenantId)
                .OrderBy(t => t.Title, StringComparer.OrdinalIgnoreCase)
                .ToList();

            isBulkUpdating = true;
            // The current filter ids are read before the options are cleared, so the user's choice
            // survives a refresh while that tenant or product still exists.
            var previousTenantId = SelectedTenantFilter.Id;
            var previousProductId = SelectedProductFilter.Id;

            TenantFilterOptions.Clear();
            TenantFilterOptions.Add(NamedFilterOption.All);
            foreach (var option in tenantPickerOptions)
            {
                TenantFilterOptions.Add(NamedFilterOption.For(option.TenantId.ToString(), option.Title));
            }

            ProductFilterOptions.Clear();
            ProductFilterOptions.Add(NamedFilterOption.All);
            // Distinct works on the (id, name) pair. The same product id under two different names
            // therefore yields two entries.
            foreach (var product in allSubscriptions
                .Select(s => (s.ProductId, s.ProductName))
                .Distinct()
                .OrderBy(p => p.ProductName, StringComparer.OrdinalIgnoreCase))
            {
                ProductFilterOptions.Add(NamedFilterOption.For(product.ProductId, product.ProductName));
            }

            // The backing field is written and the notification raised by hand, bypassing the
            // setter and its ApplyFilter call. If the old id is gone, the filter falls back to
            // All. For example, a tenant filter whose last subscription vanished resets to All.
            selectedTenantFilter = TenantFilterOptions.FirstOrDefault(o => o.Id == previousTenantId) ?? NamedFilterOption.All;
            OnPropertyChanged(nameof(SelectedTenantFilter));

            selectedProductFilter = ProductFilterOptions.FirstOrDefault(o => o.Id == previousProductId) ?? NamedFilterOption.All;
            OnPropertyChanged(nameof(SelectedProductFilter));

            // Cleared before the single ApplyFilter call, so later user edits filter live again.
            isBulkUpdating = false;
            ApplyFilter();
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private void ApplyFilter()
    {
        // The tenant, product and search conditions combine with AND. The lazy Where chain is
        // enumerated only in the loop below.
        IEnumerable<PaymentRow> filtered = allPayments;

        if (SelectedTenantFilter.Id is not null)
        {
            filtered = filtered.Where(p => p.TenantId == SelectedTenantFilter.Id);
        }

        if (SelectedProductFilter.Id is not null)
        {
            filtered = filtered.Where(p => p.ProductId == SelectedProductFilter.Id);
        }

        // The term is trimmed, then matched as a case-insensitive substring of tenant title,
        // product name, reference (when present) or payment id. For example, "  ab " becomes "ab"
        // and matches the reference "INV-AB12".
        var term = SearchText?.Trim();
        if (!string.IsNullOrWhiteSpace(term))
        {
            filtered = filtered.Where(p =>
                p.TenantTitle.Contains(term, StringComparison.OrdinalIgnoreCase)
                || p.ProductName.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (p.Reference is not null && p.Reference.Contains(term, StringComparison.OrdinalIgnoreCase))
                || p.PaymentId.Contains(term, StringComparison.OrdinalIgnoreCase));
        }

        // Captured before Clear, since clearing the bound list can reset the selection.
        var previouslySelectedId = SelectedPayment?.PaymentId;

        Payments.Clear();
        foreach (var item in filtered)
        {
            Payments.Add(item);
        }

        // The selection is restored only if the same payment is still visible. Otherwise it
        // becomes null, which clears the preview and disables the row commands.
        SelectedPayment = Payments.FirstOrDefault(p => p.PaymentId == previouslySelectedId);
        HasItems = allPayments.Count > 0;
        // Three cases: nothing loaded, everything shown, or a filtered count. With 3 of 10 rows
        // visible the message reads "3 / 10" followed by the filtered suffix.
        StatusMessage = allPayments.Count == 0
            ? "Henüz ödeme kaydı yok."
            : Payments.Count == allPayments.Count
                ? $"{allPayments.Count} ödeme."
                : $"{Payments.Count} / {allPayments.Count} ödeme (filtrelendi).";
        ExportCommand.RaiseCanExecuteChanged();
    }

    private async Task LoadPreviewForSelectionAsync(PaymentRow? payment)
    {
        // The previous load is cancelled and disposed before a new source is created. Its later
        // cancellation checks then fail early instead of overwriting this selection's state.
        previewCancellation?.Cancel();
        previewCancellation?.Dispose();
        var cancellation = new CancellationTokenSource();
        previewCancellation = cancellation;
        var cancellationToken = cancellation.Token;

        // Cleared first, so a document from the previous row never shows under the new one.
        PreviewSourcePath = null;

        if (payment is null)
        {
            PreviewPlaceholderText = "Bir ödeme seçin.";
            return;
        }

        // The service call is skipped when the row already reports no documents.
        if (payment.DocumentCount == 0)
        {
            PreviewPlaceholderText = "Bu ödemeye ait yüklenmiş bir belge yok.";
            return;
        }

        PreviewPlaceholderText = "Belge yükleniyor...";

        try
        {
            var documents = await paymentDirectoryService.ListDocumentsAsync(Guid.Parse(payment.PaymentId), cancellationToken).ConfigureAwait(true);
            // The newest document by UploadedAtUtc is the one previewed.
            var latest = documents.OrderByDescending(d => d.UploadedAtUtc).FirstOrDefault();
            // The selection may have changed during the await. A stale result must not replace the
            // newer selection's placeholder or path.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (latest is null)
            {
                PreviewPlaceholderText = "Bu ödemeye ait yüklenmiş bir belge yok.";
                return;
            }

            var localPath = await paymentDirectoryService.DownloadDocumentAsync(
                Guid.Parse(payment.PaymentId),
                Guid.Parse(latest.DocumentId),
                latest.OriginalFileName,
                cancellationToken).ConfigureAwait(true);

            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            PreviewSourcePath = localPath;
        }
        catch (OperationCanceledException)
        {
        }
        catch (InvalidOperationException)
        {
            // The failure placeholder is shown only if this load is still the current one.
            if (!cancellationToken.IsCancellationRequested)
            {
                PreviewPlaceholderText = "Belge önizlenemedi.";
            }
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = paymentAddDialogFactory();
        // The theme and owner are set before ShowDialog, so the dialog opens styled and centred
        // over the main window.
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (PaymentAddViewModel)dialog.DataContext;
        dialogViewModel.IsStandalone = true;
        dialogViewModel.TenantOptions = tenantPickerOptions;
        dialogViewModel.AllSubscriptions = allSubscriptions;

        // The settings and currency lookups are best effort. A failure leaves the dialog's own
        // defaults in place and the dialog still opens.
        try
        {
            var settings = await platformSettingsService.LoadAsync(cancellationToken).ConfigureAwait(true);
            dialogViewModel.DefaultCurrencyId = settings.DefaultCurrencyId;
        }
        catch (InvalidOperationException)
        {
        }

        try
        {
            dialogViewModel.CurrencyOptions = await currencyDirectoryService.ListAsync(onlyActive: true, cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
        }

        // The page's current filters preselect tenant and product in the dialog. The All option
        // has a null Id and is passed as null.
        dialogViewModel.ApplyFilterDefaults(
            SelectedTenantFilter.Id is null ? null : Guid.Parse(SelectedTenantFilter.Id),
            SelectedProductFilter.Id is null ? null : Guid.Parse(SelectedProductFilter.Id));

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ödeme ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme kaydediliyor...";
            // The payment is created first, and the returned id is used for the optional document
            // upload. If the upload throws, the created payment remains, the status shows the
            // error and no refresh runs.
            var newPaymentId = await paymentDirectoryService.CreateAsync(
                Guid.Parse(dialogViewModel.SelectedSubscriptionOption.SubscriptionId),
                dialogViewModel.ToAmount(),
                dialogViewModel.Currency,
                dialogViewModel.ToBillingPeriodStartOffset(),
                dialogViewModel.ToBillingPeriodEndOffset(),
                dialogViewModel.ToDueAtOffset(),
                dialogViewModel.Method,
                dialogViewModel.Reference,
                dialogViewModel.Note,
                cancellationToken).ConfigureAwait(true);

            if (!string.IsNullOrEmpty(dialogViewModel.SelectedFilePath))
            {
                StatusMessage = "Belge yükleniyor...";
                // Documents attached while adding or editing always get the fixed "Receipt" type.
                // The upload command, by contrast, lets the user pick the type.
                await paymentDirectoryService.UploadDocumentAsync(
                    newPaymentId,
                    dialogViewModel.SelectedFilePath,
                    "Receipt",
                    CurrentPlatformUserId(),
                    cancellationToken).ConfigureAwait(true);
            }

            StatusMessage = "Ödeme kaydı eklendi.";
            // The refresh sets its own loading and count messages, so the success text is visible
            // only until the reload finishes.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedPayment is null)
        {
            return;
        }

        // The selected row is captured in a local because the awaits and the modal dialog can
        // change the selection. Every later call uses this captured row.
        var payment = SelectedPayment;
        var dialog = paymentEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var dialogViewModel = (PaymentEditViewModel)dialog.DataContext;
        try
        {
            dialogViewModel.CurrencyOptions = await currencyDirectoryService.ListAsync(onlyActive: true, cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
        }

        dialogViewModel.LoadFrom(payment);

        // The newest existing document is downloaded so the dialog can show it. Listing or
        // download failures are ignored, and the edit still opens.
        if (payment.DocumentCount > 0)
        {
            try
            {
                var documents = await paymentDirectoryService.ListDocumentsAsync(Guid.Parse(payment.PaymentId), cancellationToken).ConfigureAwait(true);
                var latest = documents.OrderByDescending(d => d.UploadedAtUtc).FirstOrDefault();
                if (latest is not null)
                {
                    var localPath = await paymentDirectoryService.DownloadDocumentAsync(
                        Guid.Parse(payment.PaymentId),
                        Guid.Parse(latest.DocumentId),
                        latest.OriginalFileName,
                        cancellationToken).ConfigureAwait(true);
                    dialogViewModel.SetExistingDocumentPreview(localPath);
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ödeme düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme güncelleniyor...";
            // The update uses the captured payment id. It is followed by an optional upload of a
            // newly chosen file, with the same partial-failure behaviour as adding.
            await paymentDirectoryService.UpdateAsync(
                Guid.Parse(payment.PaymentId),
                dialogViewModel.ToAmount(),
                dialogViewModel.Currency,
                dialogViewModel.ToBillingPeriodStartOffset(),
                dialogViewModel.ToBillingPeriodEndOffset(),
                dialogViewModel.ToDueAtOffset(),
                dialogViewModel.Method,
                dialogViewModel.Reference,
                dialogViewModel.Note,
                cancellationToken).ConfigureAwait(true);

            if (!string.IsNullOrEmpty(dialogViewModel.SelectedFilePath))
            {
                StatusMessage = "Belge yükleniyor...";
                await paymentDirectoryService.UploadDocumentAsync(
                    Guid.Parse(payment.PaymentId),
                    dialogViewModel.SelectedFilePath,
                    "Receipt",
                    CurrentPlatformUserId(),
                    cancellationToken).ConfigureAwait(true);
            }

            StatusMessage = "Ödeme güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedPayment is null)
        {
            return;
        }

        var payment = SelectedPayment;
        var dialog = paymentDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var dialogViewModel = (PaymentDeleteViewModel)dialog.DataContext;
        // The confirmation dialog is seeded only with the row's amount and currency.
        dialogViewModel.Amount = payment.Amount;
        dialogViewModel.Currency = payment.Currency;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme siliniyor...";
            await paymentDirectoryService.DeleteAsync(Guid.Parse(payment.PaymentId), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ödeme silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task MarkPaidAsync(CancellationToken cancellationToken)
    {
        if (SelectedPayment is null)
        {
            return;
        }

        var payment = SelectedPayment;
        var dialog = paymentMarkPaidDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var dialogViewModel = (PaymentMarkPaidViewModel)dialog.DataContext;
        dialogViewModel.Amount = payment.Amount;
        dialogViewModel.Currency = payment.Currency;

        try
        {
            var servers = await storageServerDirectoryService.ListAsync(cancellationToken).ConfigureAwait(true);
            // Only active servers are offered. Each server id string is parsed to a Guid for
            // comparison.
            var activeServers = servers
                .Where(s => s.IsActive)
                .Select(s => new StorageServerOption(Guid.Parse(s.StorageServerId), s.Name))
                .ToList();

            // Unassigned always comes first among the real choices.
            var options = new List<StorageServerOption> { PaymentMarkPaidViewModel.UnassignedOption };
            options.AddRange(activeServers);

            // Three cases. The assigned server is among the active ones, so it is preselected. The
            // assignment points to a server not in the list, such as an inactive one, so
            // Unresolved is prepended and preselected, giving [Unresolved, Unassigned, active
            // servers...]. There is no assignment, so Unassigned is preselected.
            var assignedId = payment.AssignedStorageServerId;
            if (assignedId is not null)
            {
                var existingAssignment = options.FirstOrDefault(o => o.StorageServerId == Guid.Parse(assignedId));
                if (existingAssignment is not null)
                {
                    dialogViewModel.StorageServerOptions = options;
                    dialogViewModel.SelectedStorageServer = existingAssignment;
                }
                else
                {
                    options.Insert(0, PaymentMarkPaidViewModel.UnresolvedOption);
                    dialogViewModel.StorageServerOptions = options;
                    dialogViewModel.SelectedStorageServer = PaymentMarkPaidViewModel.UnresolvedOption;
                }
            }
            else
            {
                dialogViewModel.StorageServerOptions = options;
                dialogViewModel.SelectedStorageServer = PaymentMarkPaidViewModel.UnassignedOption;
            }
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = "Depolama sunucusu listesi yüklenemedi, mevcut atamaya dokunulmayacak: " + exception.Message;
            // If the server list cannot be loaded, only Unresolved and Unassigned are offered,
            // with Unresolved preselected, and the status explains why.
            dialogViewModel.StorageServerOptions = [PaymentMarkPaidViewModel.UnresolvedOption, PaymentMarkPaidViewModel.UnassignedOption];
            dialogViewModel.SelectedStorageServer = PaymentMarkPaidViewModel.UnresolvedOption;
        }

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ödeme onayı iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme işaretleniyor...";
            // The paid time is stamped with the current UTC time when confirmed, not taken from
            // the dialog. The server id and the clear flag come from the dialog view model's
            // interpretation of the chosen option.
            await paymentDirectoryService.MarkPaidAsync(
                Guid.Parse(payment.PaymentId),
                DateTimeOffset.UtcNow,
                dialogViewModel.SelectedStorageServerId,
                dialogViewModel.ClearStorageServerAssignment,
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ödeme 'Ödendi' olarak işaretlendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task RejectAsync(CancellationToken cancellationToken)
    {
        if (SelectedPayment is null)
        {
            return;
        }

        var payment = SelectedPayment;
        var dialog = paymentRejectDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var dialogViewModel = (PaymentRejectViewModel)dialog.DataContext;
        dialogViewModel.Amount = payment.Amount;
        dialogViewModel.Currency = payment.Currency;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Reddetme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme reddediliyor...";
            // The reason typed in the dialog is sent with the rejection. The success message
            // follows only if the call returned without throwing.
            await paymentDirectoryService.RejectAsync(Guid.Parse(payment.PaymentId), dialogViewModel.Reason, cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ödeme reddedildi - kiracıya bilgilendirme e-postası gönderildi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task UploadDocumentAsync(CancellationToken cancellationToken)
    {
        if (SelectedPayment is null)
        {
            return;
        }

        var payment = SelectedPayment;
        var dialog = paymentDocumentUploadDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var dialogViewModel = (PaymentDocumentUploadViewModel)dialog.DataContext;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Belge yükleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Belge yükleniyor...";
            // The null-forgiving path relies on the upload dialog returning true only after a file
            // was chosen. The document type is the one picked in the dialog.
            await paymentDirectoryService.UploadDocumentAsync(
                Guid.Parse(payment.PaymentId),
                dialogViewModel.SelectedFilePath!,
                dialogViewModel.SelectedDocumentType.Value,
                CurrentPlatformUserId(),
                cancellationToken).ConfigureAwait(true);
            StatusMessage = "Belge yüklendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Exports the filtered Payments view, not the full cache, so the file matches what the grid
    /// shows.
    /// </summary>
    private void Export()
    {
        if (Payments.Count == 0)
        {
            return;
        }

        var dialog = new SaveFileDialog
        {
            Title = "Ödemeleri Dışa Aktar",
            Filter = "CSV dosyası (*.csv)|*.csv",
            FileName = $"odemeler-{DateTimeOffset.Now:yyyy-MM-dd}.csv",
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            // The file is overwritten rather than appended to and written as UTF-8. Only I/O and
            // access errors are caught and reported.
            using var writer = new StreamWriter(dialog.FileName, append: false, Encoding.UTF8);
            writer.WriteLine("Durum;Kiraci;Urun;Tutar;VadeTarihi;Yontem;Referans;BelgeSayisi;OdemeId");
            foreach (var row in Payments)
            {
                writer.WriteLine(string.Join(
                    ';',
                    CsvField(row.StatusText),
                    CsvField(row.TenantTitle),
                    CsvField(row.ProductName),
                    CsvField(row.AmountDisplay),
                    CsvField(row.DueAtUtc.LocalDateTime.ToString("dd.MM.yyyy")),
                    CsvField(row.MethodText ?? string.Empty),
                    CsvField(row.Reference ?? string.Empty),
                    CsvField(row.DocumentCount.ToString()),
                    CsvField(row.PaymentId)));
            }

            StatusMessage = $"{Payments.Count} ödeme dışa aktarıldı.";
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            StatusMessage = "Dışa aktarma başarısız: " + exception.Message;
        }
    }

    /// <summary>
    /// A field is wrapped in quotes only when it contains the separator, a quote or a newline, and
    /// embedded quotes are doubled. For example, A;B becomes "A;B" and 5"x becomes "5""x".
    /// </summary>
    private static string CsvField(string value)
    {
        if (value.Contains(';') || value.Contains('"') || value.Contains('\n'))
        {
            return "\"" + value.Replace("\"", "\"\"", StringComparison.Ordinal) + "\"";
        }

        return value;
    }

    private async Task ResendApprovalNotificationAsync(CancellationToken cancellationToken)
    {
        if (SelectedPayment is null)
        {
            return;
        }

        var payment = SelectedPayment;
        // There is no confirmation dialog and no refresh afterward; only the status message
        // changes.
        try
        {
            StatusMessage = "Onay bildirimi yeniden gönderiliyor...";
            await paymentDirectoryService.ResendApprovalNotificationAsync(Guid.Parse(payment.PaymentId), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Onay bildirimi yeniden gönderildi.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// The uploader id comes from the current session. Without a session the default Guid is sent.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

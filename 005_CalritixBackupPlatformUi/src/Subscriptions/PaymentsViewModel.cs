/*
 * Backs the payments list of one subscription. RefreshAsync reloads the rows for SubscriptionId
 * from the payment directory service, and AddCommand opens the add dialog, creates the payment,
 * optionally uploads its file and then reloads. StatusMessage reports each stage, and an
 * InvalidOperationException from the services becomes that text instead of leaving the method.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

/// <summary>
/// Lists the payments of one subscription and adds a payment to it. The payments page handles the
/// other payment actions across all subscriptions.
/// </summary>
public sealed class PaymentsViewModel : ViewModelBase
{
    private readonly IPaymentDirectoryService paymentDirectoryService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSessionStore sessionStore;
    private readonly Func<PaymentAddDialog> paymentAddDialogFactory;
    private readonly WindowThemeManager themeManager;
    private string tenantTitle = string.Empty;
    private string productName = string.Empty;
    private PaymentRow? selectedPayment;
    private bool hasPayments;
    private string statusMessage = string.Empty;

    public PaymentsViewModel(
        IPaymentDirectoryService paymentDirectoryService,
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSessionStore sessionStore,
        Func<PaymentAddDialog> paymentAddDialogFactory,
        WindowThemeManager themeManager)
    {
        this.paymentDirectoryService = paymentDirectoryService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.sessionStore = sessionStore;
        this.paymentAddDialogFactory = paymentAddDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
    }

    /// <summary>
    /// Raises no change notification and is read on every refresh and create, so it must be set
    /// before RefreshCommand or AddCommand runs; the value is passed to the service unchecked.
    /// </summary>
    public Guid SubscriptionId { get; set; }

    public string TenantTitle
    {
        get => tenantTitle;
        // HeaderText is built from both names, so each setter re-announces it, and only when the
        // value actually changed.
        set { if (SetProperty(ref tenantTitle, value)) OnPropertyChanged(nameof(HeaderText)); }
    }

    public string ProductName
    {
        get => productName;
        set { if (SetProperty(ref productName, value)) OnPropertyChanged(nameof(HeaderText)); }
    }

    public string HeaderText => $"'{TenantTitle} - {ProductName}' aboneliğinin ödemeleri";

    /// <summary>
    /// Owner for the add dialog. When it is null, the application's main window is used instead.
    /// </summary>
    public Window? HostWindow { get; set; }

    public ObservableCollection<PaymentRow> Payments { get; } = [];

    public PaymentRow? SelectedPayment
    {
        get => selectedPayment;
        set => SetProperty(ref selectedPayment, value);
    }

    public bool HasPayments
    {
        get => hasPayments;
        private set
        {
            if (SetProperty(ref hasPayments, value))
            {
                OnPropertyChanged(nameof(HasNoPayments));
            }
        }
    }

    /// <summary>
    /// Has no field of its own; the HasPayments setter raises its change, so empty-list bindings
    /// update along with it.
    /// </summary>
    public bool HasNoPayments => !HasPayments;

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand AddCommand { get; }

    public string StatusMessage
    {
        get => statusMessage;
        private set => SetProperty(ref statusMessage, value);
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Ödemeler yükleniyor...";
        try
        {
            // ConfigureAwait(true) keeps the continuation on the UI thread, where the bound
            // Payments collection must be changed. A failed load keeps the previous rows.
            var items = await paymentDirectoryService.ListBySubscriptionAsync(SubscriptionId, cancellationToken).ConfigureAwait(true);
            // Captured before the rows are replaced, so the same payment can be reselected by
            // PaymentId rather than by reference to an old row object.
            var previouslySelectedId = SelectedPayment?.PaymentId;

            Payments.Clear();
            foreach (var item in items)
            {
                Payments.Add(item);
            }

            // With nothing selected before, the id is null and no row matches; a payment missing
            // from the new list also leaves the selection empty.
            SelectedPayment = Payments.FirstOrDefault(p => p.PaymentId == previouslySelectedId);
            HasPayments = Payments.Count > 0;
            // Example: three rows give "3 ödeme."; zero rows give the no-payments message for this
            // subscription.
            StatusMessage = Payments.Count == 0 ? "Bu abonelik için henüz ödeme kaydı yok." : $"{Payments.Count} ödeme.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = paymentAddDialogFactory();
        // Applies the current theme to the new window before it is shown.
        themeManager.ApplyCurrent(dialog);
        // With neither a host window nor an application main window, Owner becomes null and the
        // dialog opens unowned.
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;
        // IsStandalone stays false: the payment belongs to this list's subscription, so the form
        // hides its tenant and subscription pickers.
        var dialogViewModel = (PaymentAddViewModel)dialog.DataContext;

        try
        {
            // Without currencies the dialog still opens; its currency picker is then empty.
            dialogViewModel.CurrencyOptions = await currencyDirectoryService.ListAsync(onlyActive: true, cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
        }

        // Cancelling after the currencies were loaded saves nothing and does not reload the list.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Ödeme ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme kaydediliyor...";
            // Amount and the period and due dates come from the dialog view model's conversion
            // methods; the returned id is needed for the document upload below.
            var newPaymentId = await paymentDirectoryService.CreateAsync(
                SubscriptionId,
                dialogViewModel.ToAmount(),
                dialogViewModel.Currency,
                dialogViewModel.ToBillingPeriodStartOffset(),
                dialogViewModel.ToBillingPeriodEndOffset(),
                dialogViewModel.ToDueAtOffset(),
                dialogViewModel.Method,
                dialogViewModel.Reference,
                dialogViewModel.Note,
                cancellationToken).ConfigureAwait(true);

            // As on the payments page, a picked file is uploaded as a receipt once the payment
            // exists; a failed upload leaves the payment in place.
            if (!string.IsNullOrEmpty(dialogViewModel.SelectedFilePath))
            {
                StatusMessage = "Belge yükleniyor...";
                // The upload carries the current user's id, which is Guid.Empty when no session is
                // current.
                await paymentDirectoryService.UploadDocumentAsync(
                    newPaymentId,
                    dialogViewModel.SelectedFilePath,
                    "Receipt",
                    CurrentPlatformUserId(),
                    cancellationToken).ConfigureAwait(true);
            }

            // Reloads so the new payment appears; RefreshAsync sets its own status, which the
            // success message then replaces. A failed upload jumps to the catch and skips this
            // reload, so the new payment shows only after the next refresh.
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ödeme kaydı eklendi.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

/*
 * Drives the payment settings screen: it loads payment method settings and provider rows from
 * IPaymentGatewayDirectoryService into two observable collections, and runs method editing plus
 * provider add, edit and delete through modal dialogs. Each action follows the same path: build a
 * dialog from an injected factory, apply the current theme, make the main window its owner, fill
 * the dialog's view-model, and on confirmation call the service and then RefreshAsync to reload
 * both lists. The selected rows enable the edit and delete commands, and StatusMessage reports
 * progress, cancellation or the message of a caught InvalidOperationException.
 */
using System.Collections.ObjectModel;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.PaymentGateway;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Ödeme Sağlayıcısı ekranı view-model'i — sabit Ödeme Yöntemi listesi ve dinamik
/// Ödeme Sağlayıcısı CRUD.
/// </summary>
public sealed class PaymentGatewayViewModel : ViewModelBase
{
    private readonly IPaymentGatewayDirectoryService directoryService;
    /// <summary>
    /// Each factory is called once per action, so every command opens its own dialog instance
    /// rather than reusing one.
    /// </summary>
    private readonly Func<PaymentMethodEditDialog> paymentMethodEditDialogFactory;
    private readonly Func<PaymentGatewayProviderEditDialog> providerEditDialogFactory;
    private readonly Func<PaymentGatewayProviderDeleteDialog> providerDeleteDialogFactory;
    private readonly WindowThemeManager themeManager;

    public PaymentGatewayViewModel(
        IPaymentGatewayDirectoryService directoryService,
        Func<PaymentMethodEditDialog> paymentMethodEditDialogFactory,
        Func<PaymentGatewayProviderEditDialog> providerEditDialogFactory,
        Func<PaymentGatewayProviderDeleteDialog> providerDeleteDialogFactory,
        WindowThemeManager themeManager)
    {
        this.directoryService = directoryService;
        this.paymentMethodEditDialogFactory = paymentMethodEditDialogFactory;
        this.providerEditDialogFactory = providerEditDialogFactory;
        this.providerDeleteDialogFactory = providerDeleteDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        // Editing and deleting need a selected row; the setters below raise CanExecuteChanged so
        // bound buttons re-check these predicates whenever the selection changes.
        EditMethodCommand = new AsyncRelayCommand(EditMethodAsync, () => SelectedMethod is not null);
        AddProviderCommand = new AsyncRelayCommand(AddProviderAsync);
        EditProviderCommand = new AsyncRelayCommand(EditProviderAsync, () => SelectedProvider is not null);
        DeleteProviderCommand = new AsyncRelayCommand(DeleteProviderAsync, () => SelectedProvider is not null);
    }

    public ObservableCollection<PaymentMethodSettingRow> PaymentMethods { get; } = new();

    public ObservableCollection<PaymentGatewayProviderRow> Providers { get; } = new();

    public AsyncRelayCommand RefreshCommand { get; }

    public AsyncRelayCommand EditMethodCommand { get; }

    public AsyncRelayCommand AddProviderCommand { get; }

    public AsyncRelayCommand EditProviderCommand { get; }

    public AsyncRelayCommand DeleteProviderCommand { get; }

    private PaymentMethodSettingRow? selectedMethod;
    public PaymentMethodSettingRow? SelectedMethod
    {
        get => selectedMethod;
        set
        {
            // SetProperty reports whether the value changed, so CanExecute is only re-evaluated on
            // a real change.
            if (SetProperty(ref selectedMethod, value))
            {
                EditMethodCommand.RaiseCanExecuteChanged();
            }
        }
    }

    private PaymentGatewayProviderRow? selectedProvider;
    public PaymentGatewayProviderRow? SelectedProvider
    {
        get => selectedProvider;
        set
        {
            if (SetProperty(ref selectedProvider, value))
            {
                EditProviderCommand.RaiseCanExecuteChanged();
                DeleteProviderCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// Shown until the first RefreshAsync completes or fails.
    /// </summary>
    private string? statusMessage = "Ödeme ayarları henüz yüklenmedi.";
    public string? StatusMessage { get => statusMessage; private set => SetProperty(ref statusMessage, value); }

    /// <summary>
    /// Public so the screen can trigger the first load; every successful action also calls it, so
    /// both lists and the selection always reflect the service afterwards.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        StatusMessage = "Ödeme ayarları yükleniyor...";
        try
        {
            // The selection is remembered by key, not by row object, because Clear and Add replace
            // the row instances and the old references would no longer match.
            var previouslySelectedMethod = SelectedMethod?.Method;
            var previouslySelectedProvider = SelectedProvider?.ProviderId;

            // ConfigureAwait(true) resumes on the captured context so the bound collections and
            // properties are changed where the original call ran.
            var methods = await directoryService.ListPaymentMethodsAsync(cancellationToken).ConfigureAwait(true);
            PaymentMethods.Clear();
            // Methods are sorted by display name, ignoring case under the current culture;
            // providers below keep the order the service returns.
            foreach (var method in methods.OrderBy(m => m.MethodDisplayName, StringComparer.CurrentCultureIgnoreCase))
            {
                PaymentMethods.Add(method);
            }

            // If the previously selected method is no longer listed, FirstOrDefault yields null
            // and the edit command becomes disabled.
            SelectedMethod = PaymentMethods.FirstOrDefault(m => m.Method == previouslySelectedMethod);

            var providers = await directoryService.ListProvidersAsync(cancellationToken).ConfigureAwait(true);
            Providers.Clear();
            foreach (var provider in providers)
            {
                Providers.Add(provider);
            }

            // Same key-based reselection for providers, matched on the ProviderId string.
            SelectedProvider = Providers.FirstOrDefault(p => p.ProviderId == previouslySelectedProvider);

            // For example, 3 methods and 2 providers give "3 sabit yöntem, 2 dinamik sağlayıcı."
            StatusMessage = $"{PaymentMethods.Count} sabit yöntem, {Providers.Count} dinamik sağlayıcı.";
        }
        catch (InvalidOperationException ex)
        {
            // Only InvalidOperationException is turned into a status message; any other exception
            // leaves this method, and a failure midway can leave one list reloaded and the other
            // not.
            StatusMessage = ex.Message;
        }
    }

    private async Task EditMethodAsync(CancellationToken cancellationToken)
    {
        if (SelectedMethod is null)
        {
            return;
        }

        // The row is captured before the dialog opens so the update below targets the method that
        // was loaded into the dialog.
        var selectedMethodSnapshot = SelectedMethod;

        var dialog = paymentMethodEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        // The cast assumes the factory's dialog carries this view-model type as its DataContext;
        // any other type throws InvalidCastException.
        var viewModel = (PaymentMethodEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Ödeme Yöntemini Düzenle";
        viewModel.LoadFrom(selectedMethodSnapshot);

        // ShowDialog returns null or false when the dialog is closed without confirmation; both
        // count as cancel and nothing is sent to the service.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme yöntemi güncelleniyor...";
            // The method key comes from the snapshot, while the new values come from the dialog's
            // view-model.
            await directoryService.UpdatePaymentMethodAsync(selectedMethodSnapshot.Method, viewModel.ToRequest(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Ödeme yöntemi güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task AddProviderAsync(CancellationToken cancellationToken)
    {
        var dialog = providerEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (PaymentGatewayProviderEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Yeni Ödeme Sağlayıcısı";
        // A new provider may set its code; editing an existing one below turns this off.
        viewModel.IsCodeEditable = true;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Sağlayıcı ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme sağlayıcısı oluşturuluyor...";
            await directoryService.CreateProviderAsync(viewModel.ToRequest(), cancellationToken).ConfigureAwait(true);
            StatusMessage = "Ödeme sağlayıcısı oluşturuldu.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task EditProviderAsync(CancellationToken cancellationToken)
    {
        if (SelectedProvider is null)
        {
            return;
        }

        var providerSnapshot = SelectedProvider;

        var dialog = providerEditDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (PaymentGatewayProviderEditViewModel)dialog.DataContext;
        viewModel.DialogTitle = "Ödeme Sağlayıcısını Düzenle";
        viewModel.IsCodeEditable = false;
        viewModel.LoadFrom(providerSnapshot);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme sağlayıcısı güncelleniyor...";
            // ProviderId is held as text and parsed to a Guid here; a non-GUID value throws
            // FormatException, which the catch below does not handle.
            await directoryService.UpdateProviderAsync(Guid.Parse(providerSnapshot.ProviderId), viewModel.ToRequest(), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Ödeme sağlayıcısı güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }

    private async Task DeleteProviderAsync(CancellationToken cancellationToken)
    {
        if (SelectedProvider is null)
        {
            return;
        }

        var providerSnapshot = SelectedProvider;

        var dialog = providerDeleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = System.Windows.Application.Current?.MainWindow;
        var viewModel = (PaymentGatewayProviderDeleteViewModel)dialog.DataContext;
        // The delete dialog only receives the display name to show; the id used for deletion stays
        // in the snapshot.
        viewModel.ProviderDisplayName = providerSnapshot.DisplayName;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Ödeme sağlayıcısı siliniyor...";
            // After a successful delete, the refresh finds no row with the old id, so
            // SelectedProvider becomes null and the edit and delete commands turn off.
            await directoryService.DeleteProviderAsync(Guid.Parse(providerSnapshot.ProviderId), cancellationToken)
                .ConfigureAwait(true);
            StatusMessage = "Ödeme sağlayıcısı silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException ex)
        {
            StatusMessage = ex.Message;
        }
    }
}

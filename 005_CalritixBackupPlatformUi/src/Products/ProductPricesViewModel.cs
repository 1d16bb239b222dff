/*
 * Drives the price list of one product. RefreshAsync fills Prices from the product directory
 * service, and four commands add, edit, delete or close a price. Each change follows the same
 * path: a fresh dialog is built by its factory, themed and owned, then the user fills in or
 * confirms it, ConfirmSave may ask once more, and the service is called with the current user's id
 * before the list is reloaded. ProductId, ProductName and PricingBasis must be set before the
 * window loads, because RefreshAsync and the dialogs read them. StatusMessage reports progress,
 * cancellation and the message of any InvalidOperationException from the services.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Calritix.Backup.Application.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Products;

public sealed class ProductPricesViewModel : ViewModelBase
{
    private readonly IProductDirectoryService productDirectoryService;
    private readonly ICurrencyDirectoryService currencyDirectoryService;
    private readonly IPlatformSettingsService platformSettingsService;
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// The factories supply a new dialog for each use, because a closed WPF window cannot be shown
    /// again.
    /// </summary>
    private readonly Func<ProductPriceAddDialog> addDialogFactory;
    private readonly Func<ProductPriceEditDialog> editDialogFactory;
    private readonly Func<ProductPriceDeleteDialog> deleteDialogFactory;
    private readonly Func<ProductSaveConfirmationDialog> saveConfirmationDialogFactory;
    private readonly WindowThemeManager themeManager;
    private ProductPriceRow? selectedPrice;
    private bool hasPrices;
    private string statusMessage = string.Empty;

    private string productName = string.Empty;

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
    /// <summary>
    /// Defaults to Guid.Empty; it must be set before RefreshAsync runs, or the service is asked for
    /// the prices of the empty id.
    /// </summary>
    public Guid ProductId { get; set; }

    /// <summary>
    /// Enclosing product's pricing basis — passed through to the price Add/Edit dialogs.
    /// </summary>
    public string PricingBasis { get; set; } = "StorageBased";

    public string HeaderText => $"'{ProductName}' uygulamasının fiyat listesi";

    public ObservableCollection<ProductPriceRow> Prices { get; } = new();

    /// <summary>
    /// Set by ProductPricesDialog; when it is null, dialogs fall back to the application's main
    /// window as owner.
    /// </summary>
    public Window? HostWindow { get; set; }

    public ProductPricesViewModel(
        IProductDirectoryService productDirectoryService,
        ICurrencyDirectoryService currencyDirectoryService,
        IPlatformSettingsService platformSettingsService,
        IPlatformSessionStore sessionStore,
        Func<ProductPriceAddDialog> addDialogFactory,
        Func<ProductPriceEditDialog> editDialogFactory,
        Func<ProductPriceDeleteDialog> deleteDialogFactory,
        Func<ProductSaveConfirmationDialog> saveConfirmationDialogFactory,
        WindowThemeManager themeManager)
    {
        this.productDirectoryService = productDirectoryService;
        this.currencyDirectoryService = currencyDirectoryService;
        this.platformSettingsService = platformSettingsService;
        this.sessionStore = sessionStore;
        this.addDialogFactory = addDialogFactory;
        this.editDialogFactory = editDialogFactory;
        this.deleteDialogFactory = deleteDialogFactory;
        this.saveConfirmationDialogFactory = saveConfirmationDialogFactory;
        this.themeManager = themeManager;

        RefreshCommand = new AsyncRelayCommand(RefreshAsync);
        AddCommand = new AsyncRelayCommand(AddAsync);
        // Edit and delete are enabled only when the selected price has no subscriptions. With no
        // selection the comparison null == 0 is false, so both stay disabled.
        EditCommand = new AsyncRelayCommand(EditAsync, () => SelectedPrice?.SubscriptionCount == 0);
        DeleteCommand = new AsyncRelayCommand(DeleteAsync, () => SelectedPrice?.SubscriptionCount == 0);
        // Closing is enabled only for a selected price that has no end of validity yet.
        ClosePriceCommand = new AsyncRelayCommand(
            ClosePriceAsync,
            () => SelectedPrice is { EffectiveToUtc: null });
    }

    // Blocking "Evet"/"Hayır" confirmation with clear wording about what the action does.
    private bool ConfirmSave(string headerText, string message)
    {
        var dialog = saveConfirmationDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        // The cast relies on the dialog's constructor having set DataContext to its view model.
        var dialogViewModel = (ProductSaveConfirmationViewModel)dialog.DataContext;
        dialogViewModel.HeaderText = headerText;
        dialogViewModel.Message = message;

        // ShowDialog returns false or null when the window closes without confirming, so only an
        // explicit confirm counts as yes.
        return dialog.ShowDialog() == true;
    }

    public AsyncRelayCommand RefreshCommand { get; }
    public AsyncRelayCommand AddCommand { get; }
    public AsyncRelayCommand EditCommand { get; }
    public AsyncRelayCommand DeleteCommand { get; }
    public AsyncRelayCommand ClosePriceCommand { get; }

    public bool HasPrices
    {
        get => hasPrices;
        private set
        {
            if (SetProperty(ref hasPrices, value))
            {
                OnPropertyChanged(nameof(HasNoPrices));
            }
        }
    }

    public bool HasNoPrices => !HasPrices;

    public ProductPriceRow? SelectedPrice
    {
        get => selectedPrice;
        set
        {
            if (SetProperty(ref selectedPrice, value))
            {
                // Each selection change re-queries the three commands whose availability depends
                // on the selected row.
                EditCommand.RaiseCanExecuteChanged();
                DeleteCommand.RaiseCanExecuteChanged();
                ClosePriceCommand.RaiseCanExecuteChanged();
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
        StatusMessage = "Fiyatlar yükleniyor...";

        try
        {
            // Loading completes before the list is touched, so a failed call leaves the previous
            // rows and selection in place.
            var loaded = await productDirectoryService.ListPricesAsync(ProductId, cancellationToken)
                .ConfigureAwait(true);

            // The selected id is captured before Clear because clearing may reset the bound
            // selection, and the replacement rows are different instances that can only be matched
            // by PriceId.
            var previouslySelectedId = SelectedPrice?.PriceId;

            Prices.Clear();
            foreach (var price in loaded)
            {
                Prices.Add(price);
            }

            // Matching by id keeps the selection across reloads; if no row has that id, the
            // selection becomes null and the dependent commands disable.
            SelectedPrice = System.Linq.Enumerable.FirstOrDefault(Prices, p => p.PriceId == previouslySelectedId);
            HasPrices = Prices.Count > 0;
            // With three rows the status shows the count, as in "3 fiyat."; an empty list shows
            // the no-prices text instead.
            StatusMessage = Prices.Count == 0 ? "Bu uygulama için henüz bir fiyat tanımlanmadı." : $"{Prices.Count} fiyat.";
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    // Two-step flow: fill in and validate the form first, then confirm what is about
    // to happen before calling the service.
    private async Task AddAsync(CancellationToken cancellationToken)
    {
        var dialog = addDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductPriceAddViewModel)dialog.DataContext;
        dialogViewModel.ProductName = ProductName;
        dialogViewModel.PricingBasis = PricingBasis;

        // Seed the form's default currency + GB baseline from the platform's configured
        // defaults so the admin starts with sensible values.
        try
        {
            // A failure here only skips the defaults; the currency list below is still requested.
            var settings = await platformSettingsService.LoadAsync(cancellationToken).ConfigureAwait(true);
            dialogViewModel.DefaultCurrencyId = settings.DefaultCurrencyId;
            dialogViewModel.StorageGigabytesBaselineValue = settings.DefaultPricingStorageGb;
        }
        catch (InvalidOperationException)
        {
            // No seeded defaults available — the form still opens and validates as usual.
        }

        try
        {
            dialogViewModel.CurrencyOptions = await currencyDirectoryService.ListAsync(true, cancellationToken)
                .ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
            // Dropdown stays empty; the form remains usable but will not validate.
        }

        // A false or null result, which includes closing the window, cancels without calling the
        // service.
        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Fiyat ekleme iptal edildi.";
            return;
        }

        // The null-forgiving operator assumes a currency is selected whenever the form returned
        // true. N2 gives two decimals in the current culture, so 1234.5 shows as 1,234.50 under
        // en-US. The date is shown as day, month, year.
        var message =
            $"'{ProductName}' için {dialogViewModel.AmountValue:N2} {dialogViewModel.SelectedCurrency!.Code} tutarında yeni bir fiyat, {dialogViewModel.EffectiveFrom:dd.MM.yyyy} tarihinden itibaren geçerli olacak şekilde eklenecek.";

        if (!ConfirmSave("Fiyat Eklemeyi Onayla", message))
        {
            StatusMessage = "Fiyat ekleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Fiyat ekleniyor...";
            // The effective date is sent as a DateTimeOffset carrying the local offset for that
            // date, built by the form's view model.
            await productDirectoryService.CreatePriceAsync(
                    ProductId,
                    dialogViewModel.ToAmount(),
                    dialogViewModel.SelectedCurrency.Code,
                    dialogViewModel.ToEffectiveFromOffset(),
                    CurrentPlatformUserId(),
                    dialogViewModel.ToStorageGigabytesBaseline(),
                    dialogViewModel.ToBillingCycle(),
                    dialogViewModel.ToVatRatePercent(),
                    dialogViewModel.IsVatIncluded,
                    cancellationToken)
                .ConfigureAwait(true);

            // RefreshAsync replaces this text at once with its count message, unless the reload
            // itself fails.
            StatusMessage = "Fiyat eklendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task EditAsync(CancellationToken cancellationToken)
    {
        if (SelectedPrice is null)
        {
            return;
        }

        // The row is captured so the id used for the update stays fixed even if the selection
        // changes while dialogs are open.
        var price = SelectedPrice;

        var dialog = editDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductPriceEditViewModel)dialog.DataContext;
        dialogViewModel.ProductName = ProductName;
        dialogViewModel.PricingBasis = PricingBasis;

        try
        {
            // Currencies must load before LoadFrom, which resolves the row's currency code against
            // this list. If loading fails, the form cannot pass the currency rule and so cannot be
            // confirmed.
            dialogViewModel.CurrencyOptions = await currencyDirectoryService.ListAsync(true, cancellationToken)
                .ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
            // Dropdown stays empty; the form remains usable but will not validate.
        }

        // LoadFrom runs after PricingBasis is set, so its revalidation applies the right storage
        // rule.
        dialogViewModel.LoadFrom(price);

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Fiyat düzenleme iptal edildi.";
            return;
        }

        var message =
            $"'{ProductName}' fiyatı {dialogViewModel.AmountValue:N2} {dialogViewModel.SelectedCurrency!.Code}, {dialogViewModel.EffectiveFrom:dd.MM.yyyy} başlangıç tarihiyle güncellenecek.";

        if (!ConfirmSave("Fiyat Güncellemeyi Onayla", message))
        {
            StatusMessage = "Fiyat düzenleme iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Fiyat güncelleniyor...";
            // PriceId is held as text on the row and parsed back to a Guid for the service call.
            await productDirectoryService.UpdatePriceAsync(
                    ProductId,
                    Guid.Parse(price.PriceId),
                    dialogViewModel.ToAmount(),
                    dialogViewModel.SelectedCurrency.Code,
                    dialogViewModel.ToEffectiveFromOffset(),
                    CurrentPlatformUserId(),
                    dialogViewModel.ToStorageGigabytesBaseline(),
                    dialogViewModel.ToBillingCycle(),
                    dialogViewModel.ToVatRatePercent(),
                    dialogViewModel.IsVatIncluded,
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Fiyat güncellendi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    private async Task DeleteAsync(CancellationToken cancellationToken)
    {
        if (SelectedPrice is null)
        {
            return;
        }

        var price = SelectedPrice;

        var dialog = deleteDialogFactory();
        themeManager.ApplyCurrent(dialog);
        dialog.Owner = HostWindow ?? System.Windows.Application.Current?.MainWindow;

        var dialogViewModel = (ProductPriceDeleteViewModel)dialog.DataContext;
        // The delete dialog itself acts as the confirmation, so no ConfirmSave step follows.
        dialogViewModel.AmountDisplay = price.AmountDisplay;

        if (dialog.ShowDialog() != true)
        {
            StatusMessage = "Silme işlemi iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Fiyat siliniyor...";
            await productDirectoryService.DeletePriceAsync(
                    ProductId,
                    Guid.Parse(price.PriceId),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Fiyat silindi.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    // Closes the price's validity window instead of deleting it; subscriptions already
    // opened on this price are not affected.
    private async Task ClosePriceAsync(CancellationToken cancellationToken)
    {
        if (SelectedPrice is null)
        {
            return;
        }

        var price = SelectedPrice;

        // No form is shown here, only the confirmation, and the row's AmountDisplay text is quoted
        // as it is.
        var message =
            $"'{ProductName}' fiyatı ({price.AmountDisplay}) pasife alınacak - yeni açılacak aboneliklerde artık seçilemeyecek. Bu fiyattan zaten açılmış abonelikler ETKİLENMEZ.";

        if (!ConfirmSave("Fiyatı Pasife Almayı Onayla", message))
        {
            StatusMessage = "Pasife alma iptal edildi.";
            return;
        }

        try
        {
            StatusMessage = "Fiyat pasife alınıyor...";
            await productDirectoryService.ClosePriceAsync(
                    ProductId,
                    Guid.Parse(price.PriceId),
                    CurrentPlatformUserId(),
                    cancellationToken)
                .ConfigureAwait(true);

            StatusMessage = "Fiyat pasife alındı.";
            await RefreshAsync(cancellationToken).ConfigureAwait(true);
        }
        catch (InvalidOperationException exception)
        {
            StatusMessage = exception.Message;
        }
    }

    /// <summary>
    /// Without a session, the empty Guid is sent as the acting user.
    /// </summary>
    private Guid CurrentPlatformUserId() => sessionStore.Current?.UserId ?? Guid.Empty;
}

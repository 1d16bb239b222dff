/*
 * Acts as the main window's shell: it holds one long-lived page object per screen, all injected,
 * and switches among them through SetPage, which replaces CurrentViewModel, PageTitle and
 * PageSubtitle together. Each asynchronous navigation shows the new page first and then awaits
 * that page's own load method, so the header changes before data arrives. Session-dependent
 * properties are computed from the session store on every read, so bindings see a change only
 * after RefreshSession raises notifications. Theme switching, closing, sign-in and sign-out are
 * raised as events for the window to handle rather than done here.
 */
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Platform.Ui.Models;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Platform.Common.Mvvm;
using System.Windows;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Views;

namespace Calritix.Backup.Platform.Ui.ViewModels;

/// <summary>
/// Bound as the window's data context, with commands wired to navigation and user-menu controls;
/// page objects are reused across visits, so each page keeps its state between navigations and is
/// reloaded on each visit.
/// </summary>
public sealed class MainWindowViewModel : ViewModelBase
{
    /// <summary>
    /// Starting page, and the page RefreshSession returns to after any session change.
    /// </summary>
    private readonly DashboardViewModel dashboard;
    private readonly TenantsViewModel tenants;
    private readonly TenantMachinesViewModel tenantMachines;
    private readonly TenantUsersViewModel tenantUsers;
    private readonly SubscriptionsViewModel subscriptions;
    private readonly SubscriptionPendingDeletionViewModel subscriptionPendingDeletion;
    private readonly StorageMigrationsViewModel storageMigrations;
    private readonly PlatformMaintenancePlansViewModel maintenancePlans;
    private readonly PaymentsPageViewModel paymentsPage;
    private readonly ActivationViewModel activation;
    private readonly PlatformUsersViewModel platformUsers;
    private readonly StorageUsageViewModel storageUsage;
    /// <summary>
    /// Named applications but holds the ProductsViewModel passed as products; it backs
    /// NavigateApplicationsCommand and the Applications page.
    /// </summary>
    private readonly ProductsViewModel applications;
    private readonly StorageServersViewModel storageServers;
    private readonly RegionsViewModel regions;
    private readonly PaymentGatewayViewModel paymentGateway;
    private readonly CategoriesViewModel categories;
    private readonly CurrenciesViewModel currencies;
    private readonly CurrencyExchangeRatesViewModel currencyExchangeRates;
    private readonly CountriesViewModel countries;
    private readonly ValidationReportViewModel validationReport;
    private readonly ProfileViewModel profile;
    private readonly ChangePasswordViewModel changePassword;
    /// <summary>
    /// Used only by SignOutAsync to end the session remotely before the local store is cleared.
    /// </summary>
    private readonly IPlatformProfileService profileService;
    private readonly TenantReportViewModel tenantReport;
    private readonly StorageReportViewModel storageReport;
    private readonly BlacklistViewModel blacklist;
    private readonly TenantOperationsSummaryViewModel tenantOperationsSummary;
    private readonly BillingSummaryReportViewModel billingSummaryReport;
    /// <summary>
    /// A view, not a view model, is placed in CurrentViewModel for the Settings page; its data is
    /// loaded through platformSettingsViewModel, so both must refer to the same settings screen.
    /// </summary>
    private readonly SettingsView settingsView;
    private readonly PlatformSettingsViewModel platformSettingsViewModel;
    private readonly AboutView aboutView;
    /// <summary>
    /// Single source for every session property below; nothing here caches session data, so a
    /// property reads the store at the moment the binding asks.
    /// </summary>
    private readonly IPlatformSessionStore sessionStore;
    /// <summary>
    /// Typed as object because it can hold either a view model or a view such as settingsView or
    /// aboutView.
    /// </summary>
    private object? currentViewModel;
    private bool isUserMenuOpen;
    /// <summary>
    /// Defaults equal the dashboard's title and subtitle in NavigateDashboardAsync, so the header
    /// already matches the dashboard set in the constructor before InitializeAsync runs.
    /// </summary>
    private string pageTitle = "Genel Bakış";
    private string pageSubtitle = "Platform özeti";

    /// <summary>
    /// Every page and service arrives through this constructor; none are checked for null, so a
    /// missing registration surfaces only when its page is first opened.
    /// </summary>
    public MainWindowViewModel(
        DashboardViewModel dashboard,
        TenantsViewModel tenants,
        TenantMachinesViewModel tenantMachines,
        TenantUsersViewModel tenantUsers,
        SubscriptionsViewModel subscriptions,
        SubscriptionPendingDeletionViewModel subscriptionPendingDeletion,
        StorageMigrationsViewModel storageMigrations,
        PlatformMaintenancePlansViewModel maintenancePlans,
        PaymentsPageViewModel paymentsPage,
        ActivationViewModel activation,
        PlatformUsersViewModel platformUsers,
        StorageUsageViewModel storageUsage,
        ValidationReportViewModel validationReport,
        ProductsViewModel products,
        StorageServersViewModel storageServers,
        RegionsViewModel regions,
        PaymentGatewayViewModel paymentGateway,
        CategoriesViewModel categories,
        CurrenciesViewModel currencies,
        CurrencyExchangeRatesViewModel currencyExchangeRates,
        CountriesViewModel countries,
        TenantReportViewModel tenantReport,
        StorageReportViewModel storageReport,
        BlacklistViewModel blacklist,
        TenantOperationsSummaryViewModel tenantOperationsSummary,
        BillingSummaryReportViewModel billingSummaryReport,
        ProfileViewModel profile,
        ChangePasswordViewModel changePassword,
        IPlatformProfileService profileService,
        SettingsView settingsView,
        PlatformSettingsViewModel platformSettingsViewModel,
        AboutView aboutView,
        IPlatformSessionStore sessionStore,
        IBusyOverlayService busyOverlay)
    {
        this.dashboard = dashboard;
        this.tenants = tenants;
        this.tenantMachines = tenantMachines;
        this.tenantUsers = tenantUsers;
        this.subscriptions = subscriptions;
        this.subscriptionPendingDeletion = subscriptionPendingDeletion;
        this.storageMigrations = storageMigrations;
        this.maintenancePlans = maintenancePlans;
        this.paymentsPage = paymentsPage;
        this.activation = activation;
        this.platformUsers = platformUsers;
        this.storageUsage = storageUsage;
        this.validationReport = validationReport;
        this.applications = products;
        this.storageServers = storageServers;
        this.regions = regions;
        this.paymentGateway = paymentGateway;
        this.categories = categories;
        this.currencies = currencies;
        this.currencyExchangeRates = currencyExchangeRates;
        this.countries = countries;
        this.profile = profile;
        this.changePassword = changePassword;
        this.profileService = profileService;
        this.settingsView = settingsView;
        this.platformSettingsViewModel = platformSettingsViewModel;
        this.aboutView = aboutView;
        this.sessionStore = sessionStore;
        BusyOverlay = busyOverlay;
        this.tenantReport = tenantReport;
        this.storageReport = storageReport;
        this.blacklist = blacklist;
        this.tenantOperationsSummary = tenantOperationsSummary;
        this.billingSummaryReport = billingSummaryReport;

        // Assigned to the field rather than the property, so construction raises no change
        // notification and starts no data load; loading waits for InitializeAsync.
        currentViewModel = dashboard;
        // Every navigation command ignores its parameter and delegates to one private Navigate
        // method; the command wrappers come from the shared Mvvm library.
        NavigateDashboardCommand = new AsyncRelayCommand(_ => NavigateDashboardAsync());
        NavigateTenantsCommand = new AsyncRelayCommand(_ => NavigateTenantsAsync());
        NavigateTenantMachinesCommand = new AsyncRelayCommand(_ => NavigateTenantMachinesAsync());
        NavigateTenantUsersCommand = new AsyncRelayCommand(_ => NavigateTenantUsersAsync());
        NavigateSubscriptionsCommand = new AsyncRelayCommand(_ => NavigateSubscriptionsAsync());
        NavigateSubscriptionPendingDeletionCommand = new AsyncRelayCommand(_ => NavigateSubscriptionPendingDeletionAsync());
        NavigateStorageMigrationsCommand = new AsyncRelayCommand(_ => NavigateStorageMigrationsAsync());
        NavigateMaintenancePlansCommand = new AsyncRelayCommand(_ => NavigateMaintenancePlansAsync());
        NavigatePaymentsPageCommand = new AsyncRelayCommand(_ => NavigatePaymentsPageAsync());
        NavigateApplicationsCommand = new AsyncRelayCommand(_ => NavigateApplicationsAsync());
        NavigateStorageServersCommand = new AsyncRelayCommand(_ => NavigateStorageServersAsync());
        NavigateRegionsCommand = new AsyncRelayCommand(_ => NavigateRegionsAsync());
        NavigatePaymentGatewayCommand = new AsyncRelayCommand(_ => NavigatePaymentGatewayAsync());
        NavigateCategoriesCommand = new AsyncRelayCommand(_ => NavigateCategoriesAsync());
        NavigateCurrenciesCommand = new AsyncRelayCommand(_ => NavigateCurrenciesAsync());
        NavigateCurrencyExchangeRatesCommand = new AsyncRelayCommand(_ => NavigateCurrencyExchangeRatesAsync());
        NavigateCountriesCommand = new AsyncRelayCommand(_ => NavigateCountriesAsync());
        NavigateActivationCommand = new AsyncRelayCommand(_ => NavigateActivationAsync());
        NavigateValidationReportCommand = new AsyncRelayCommand(_ => NavigateValidationReportAsync());
        NavigatePlatformUsersCommand = new AsyncRelayCommand(_ => NavigatePlatformUsersAsync());
        NavigateStorageUsageCommand = new AsyncRelayCommand(_ => NavigateStorageUsageAsync());
        NavigateTenantReportCommand = new AsyncRelayCommand(_ => NavigateTenantReportAsync());
        NavigateStorageReportCommand = new AsyncRelayCommand(_ => NavigateStorageReportAsync());
        NavigateBlacklistCommand = new AsyncRelayCommand(_ => NavigateBlacklistAsync());
        NavigateTenantOperationsSummaryCommand = new AsyncRelayCommand(_ => NavigateTenantOperationsSummaryAsync());
        NavigateBillingSummaryReportCommand = new AsyncRelayCommand(_ => NavigateBillingSummaryReportAsync());
        // Asynchronous because opening Settings also awaits a reload of platform settings.
        SettingsCommand = new AsyncRelayCommand(_ => NavigateSettingsAsync());
        // The view model only raises this event; the subscriber decides how the theme is switched.
        ToggleThemeCommand = new RelayCommand(() => ThemeToggleRequested?.Invoke(this, EventArgs.Empty));
        // Synchronous because the About page loads no data.
        AboutCommand = new RelayCommand(NavigateAbout);
        CloseCommand = new RelayCommand(() => CloseWindowRequested?.Invoke(this, EventArgs.Empty));
        // Flips the menu state; every user-menu action below also sets it back to false before
        // acting.
        ToggleUserMenuCommand = new RelayCommand(() => IsUserMenuOpen = !IsUserMenuOpen);
        SignInCommand = new RelayCommand(() => SignInRequested?.Invoke(this, EventArgs.Empty));
        SignOutCommand = new AsyncRelayCommand(_ => SignOutAsync());
        NavigateProfileCommand = new AsyncRelayCommand(_ => NavigateProfileAsync());
        NavigateChangePasswordCommand = new RelayCommand(NavigateChangePassword);
    }

    /// <summary>
    /// Exposed so the window can bind a busy indicator to the same service the pages use.
    /// </summary>
    public IBusyOverlayService BusyOverlay { get; }
    public AsyncRelayCommand NavigateDashboardCommand { get; }
    public AsyncRelayCommand NavigateTenantsCommand { get; }
    public AsyncRelayCommand NavigateTenantMachinesCommand { get; }
    public AsyncRelayCommand NavigateTenantUsersCommand { get; }
    public AsyncRelayCommand NavigateSubscriptionsCommand { get; }
    public AsyncRelayCommand NavigateSubscriptionPendingDeletionCommand { get; }
    public AsyncRelayCommand NavigateStorageMigrationsCommand { get; }
    public AsyncRelayCommand NavigateMaintenancePlansCommand { get; }
    public AsyncRelayCommand NavigatePaymentsPageCommand { get; }
    public AsyncRelayCommand NavigateApplicationsCommand { get; }
    public AsyncRelayCommand NavigateStorageServersCommand { get; }
    public AsyncRelayCommand NavigateRegionsCommand { get; }
    public AsyncRelayCommand NavigatePaymentGatewayCommand { get; }
    public AsyncRelayCommand NavigateCategoriesCommand { get; }
    public AsyncRelayCommand NavigateCurrenciesCommand { get; }
    public AsyncRelayCommand NavigateCurrencyExchangeRatesCommand { get; }
    public AsyncRelayCommand NavigateCountriesCommand { get; }
    public AsyncRelayCommand NavigateActivationCommand { get; }
    public AsyncRelayCommand NavigateValidationReportCommand { get; }
    public AsyncRelayCommand NavigatePlatformUsersCommand { get; }
    public AsyncRelayCommand NavigateStorageUsageCommand { get; }
    public AsyncRelayCommand NavigateTenantReportCommand { get; }
    public AsyncRelayCommand NavigateStorageReportCommand { get; }
    public AsyncRelayCommand NavigateBlacklistCommand { get; }
    public AsyncRelayCommand NavigateTenantOperationsSummaryCommand { get; }
    public AsyncRelayCommand NavigateBillingSummaryReportCommand { get; }
    public AsyncRelayCommand SettingsCommand { get; }
    public RelayCommand ToggleThemeCommand { get; }
    public RelayCommand AboutCommand { get; }
    public RelayCommand CloseCommand { get; }
    public event EventHandler? ThemeToggleRequested;
    public event EventHandler? CloseWindowRequested;

    // User menu
    public RelayCommand ToggleUserMenuCommand { get; }
    public RelayCommand SignInCommand { get; }
    public AsyncRelayCommand SignOutCommand { get; }
    public AsyncRelayCommand NavigateProfileCommand { get; }
    public RelayCommand NavigateChangePasswordCommand { get; }
    /// <summary>
    /// Raised by the window's sign-in control; the subscriber performs sign-in and is expected to
    /// call RefreshSession afterwards so the session properties update.
    /// </summary>
    public event EventHandler? SignInRequested;
    /// <summary>
    /// Raised only after the local session has been cleared and the dashboard reload has been
    /// started.
    /// </summary>
    public event EventHandler? SignOutRequested;

    public bool IsUserMenuOpen
    {
        get => isUserMenuOpen;
        set => SetProperty(ref isUserMenuOpen, value);
    }

    /// <summary>
    /// Recomputed on each read; a sign-in or sign-out shows in the UI only after RefreshSession
    /// notifies it.
    /// </summary>
    public bool IsSignedIn => sessionStore.Current is not null;
    public bool IsNotSignedIn => !IsSignedIn;
    /// <summary>
    /// With no session the null-conditional yields null, and the is true pattern turns that into
    /// false rather than throwing.
    /// </summary>
    public bool IsAdmin => sessionStore.Current?.Roles.Contains(PlatformUserRole.Admin) is true;
    public bool CanManageTenants => PlatformSessionCapabilities.CanManageTenants(sessionStore);
    public bool CanManageBilling => PlatformSessionCapabilities.CanManageBilling(sessionStore);
    /// <summary>
    /// The reports menu group is shown when the user is an admin or holds either the tenant or
    /// billing capability.
    /// </summary>
    public bool IsReportsGroupVisible => IsAdmin || CanManageTenants || CanManageBilling;
    /// <summary>
    /// Falls back to a fixed signed-out label when there is no session.
    /// </summary>
    public string SessionDisplayName => sessionStore.Current?.EmailAddress ?? "Oturum kapalı";

    /// <summary>
    /// Returns an empty string when signed out; otherwise joins the role display text with the
    /// session's ExpiresAt, converted to local time and formatted with the general short date-time
    /// pattern of the current culture.
    /// </summary>
    public string SessionRoleText
    {
        get
        {
            PlatformAuthSession? session = sessionStore.Current;
            if (session is null)
            {
                return string.Empty;
            }

            string role = PlatformRoleDisplay.ToDisplayText(session.Roles);
            return $"{role} · Son giriş: {session.ExpiresAt.LocalDateTime:g}";
        }
    }

    public string SessionInitials => ComputeInitials(sessionStore.Current?.EmailAddress);

    /// <summary>
    /// Must be called whenever the session store changes, because every session property is
    /// computed and raises no notification of its own. The dashboard reload is started without
    /// being awaited, so any exception from it is not observed by this method.
    /// </summary>
    public void RefreshSession()
    {
        OnPropertyChanged(nameof(IsSignedIn));
        OnPropertyChanged(nameof(IsNotSignedIn));
        OnPropertyChanged(nameof(IsAdmin));
        OnPropertyChanged(nameof(CanManageTenants));
        OnPropertyChanged(nameof(CanManageBilling));
        OnPropertyChanged(nameof(IsReportsGroupVisible));
        OnPropertyChanged(nameof(SessionDisplayName));
        OnPropertyChanged(nameof(SessionRoleText));
        OnPropertyChanged(nameof(SessionInitials));
        _ = NavigateDashboardAsync();
    }

    /// <summary>
    /// Closes the menu first so it is not left open over the dashboard. An
    /// InvalidOperationException from the remote sign-out is ignored so the local session is still
    /// cleared; any other exception propagates and leaves the session in place.
    /// </summary>
    private async Task SignOutAsync()
    {
        IsUserMenuOpen = false;
        try
        {
            // Resumes on the captured UI context because the steps that follow raise
            // property-change notifications and events.
            await profileService.SignOutAsync().ConfigureAwait(true);
        }
        catch (InvalidOperationException)
        {
        }
        // Clearing happens before RefreshSession so the notifications it raises report the
        // signed-out state.
        sessionStore.Clear();
        RefreshSession();
        SignOutRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The page is switched before the await, so the profile header appears at once and its data
    /// fills in when RefreshAsync completes.
    /// </summary>
    private async Task NavigateProfileAsync()
    {
        IsUserMenuOpen = false;
        SetPage(profile, "Profil", "Platform kullanıcı profili");
        await profile.RefreshAsync().ConfigureAwait(true);
    }

    private void NavigateChangePassword()
    {
        IsUserMenuOpen = false;
        // Reset runs before the page is shown so fields from an earlier visit are not displayed;
        // this page loads nothing, so the method stays synchronous.
        changePassword.Reset();
        SetPage(changePassword, "Parola Değiştir", "Parola değiştirme");
    }

    /// <summary>
    /// Builds an avatar label from the part of the address before the first '@'. Example: prefix
    /// first.last splits into first and last, giving FL; prefix admin has one part and gives A.
    /// Null, empty or whitespace input returns a question mark.
    /// </summary>
    private static string ComputeInitials(string? emailAddress)
    {
        if (string.IsNullOrWhiteSpace(emailAddress))
        {
            return "?";
        }

        string prefix = emailAddress.Split('@')[0];
        // RemoveEmptyEntries drops empty pieces from repeated or edge separators, so a..b still
        // yields the two parts a and b.
        string[] parts = prefix.Split(['.', '_', '-'], StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length >= 2)
        {
            return $"{char.ToUpperInvariant(parts[0][0])}{char.ToUpperInvariant(parts[1][0])}";
        }

        // With fewer than two parts the first character of the whole prefix is used, not of
        // parts[0], so a prefix starting with a separator yields that separator.
        return char.ToUpperInvariant(prefix[0]).ToString();
    }

    /// <summary>
    /// The private setter means only the constructor and SetPage change the shown page.
    /// </summary>
    public object? CurrentViewModel
    {
        get => currentViewModel;
        private set => SetProperty(ref currentViewModel, value);
    }

    public string PageTitle
    {
        get => pageTitle;
        private set => SetProperty(ref pageTitle, value);
    }

    public string PageSubtitle
    {
        get => pageSubtitle;
        private set => SetProperty(ref pageSubtitle, value);
    }

    /// <summary>
    /// Performs the first data load; it returns the dashboard task so the caller can await it or
    /// observe its failure.
    /// </summary>
    public Task InitializeAsync()
    {
        return NavigateDashboardAsync();
    }

    private async Task NavigateDashboardAsync()
    {
        // These strings match the field defaults, so the header does not change visibly on
        // startup.
        SetPage(dashboard, "Genel Bakış", "Platform özeti");
        // ConfigureAwait(true) keeps the continuation on the UI context; every navigation method
        // follows the same pattern.
        await dashboard.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateTenantsAsync()
    {
        SetPage(tenants, "Kiracılar", "Kayıtlı kiracılar ve lisans durumları");
        await tenants.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateTenantMachinesAsync()
    {
        SetPage(tenantMachines, "Kiracı Makineleri", "Kiracılara kayıtlı makineler ve koltuk/aktivasyon durumları");
        await tenantMachines.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateTenantUsersAsync()
    {
        SetPage(tenantUsers, "Kiracı Kullanıcıları", "Tüm kiracılardaki yetkili kullanıcılar");
        await tenantUsers.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateSubscriptionsAsync()
    {
        SetPage(subscriptions, "Abonelikler", "Tüm kiracılardaki abonelikler ve ödeme takibi");
        await subscriptions.RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Same show-then-load sequence as the other pages; only the strings differ.
    /// </summary>
    private async Task NavigateSubscriptionPendingDeletionAsync()
    {
        SetPage(
            subscriptionPendingDeletion,
            "Silinmeye Hazır",
            "Saklama süresi dolmuş, silinmeyi bekleyen abonelik verileri");
        await subscriptionPendingDeletion.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateStorageMigrationsAsync()
    {
        SetPage(
            storageMigrations,
            "Taşımalar",
            "Abonelik depolama verilerinin bir sunucudan diğerine planlanmış taşınması");
        await storageMigrations.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateMaintenancePlansAsync()
    {
        SetPage(
            maintenancePlans,
            "Bakım Planları",
            "Planlanan platform bakımları ve kiracı kullanıcılarına gönderilecek bildirimler");
        await maintenancePlans.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigatePaymentsPageAsync()
    {
        SetPage(
            paymentsPage,
            "Ödemeler",
            "Tüm kiracılardaki tüm ödemeler - Nakit/Havale/Kredi Kartı manuel giriş");
        await paymentsPage.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateApplicationsAsync()
    {
        SetPage(applications, "Uygulamalar", "Uygulama kayıtları yönetimi");
        await applications.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateStorageServersAsync()
    {
        SetPage(storageServers, "Depolama Sunucuları", "S3 uyumlu depolama sunucuları ve kapasite yönetimi");
        await storageServers.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateRegionsAsync()
    {
        SetPage(regions, "Bölgeler", "Depolama sunucuları ve kiracılar için coğrafi bölgeler");
        await regions.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigatePaymentGatewayAsync()
    {
        SetPage(paymentGateway, "Ödeme Ayarları", "Ödeme yöntemleri ve online ödeme sağlayıcıları");
        await paymentGateway.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateCurrenciesAsync()
    {
        SetPage(currencies, "Döviz Tanımları", "Döviz kodları, sembolleri ve TL kurları");
        await currencies.RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// This page is loaded with InitializeAsync instead of RefreshAsync, unlike the other pages.
    /// </summary>
    private async Task NavigateCurrencyExchangeRatesAsync()
    {
        SetPage(currencyExchangeRates, "Döviz Kurları", "Döviz kuru geçmişi ve TCMB senkronizasyonu");
        await currencyExchangeRates.InitializeAsync().ConfigureAwait(true);
    }

    private async Task NavigateCountriesAsync()
    {
        SetPage(countries, "Ülke/Şehir Tanımları", "Ülke ve şehir referans listesi");
        await countries.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateCategoriesAsync()
    {
        SetPage(categories, "Uygulama Kategorileri", "Uygulamaların sınıflandırıldığı kategoriler");
        await categories.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateActivationAsync()
    {
        SetPage(activation, "Aktivasyon", "Bekleyen talepler ve aktivasyon üretimi");
        await activation.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateValidationReportAsync()
    {
        SetPage(validationReport, "Validasyon Raporu", "Depolama ve kullanıcı limiti politika/uyum durumu");
        await validationReport.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigatePlatformUsersAsync()
    {
        SetPage(platformUsers, "Kullanıcılar", "Platform yöneticisi kullanıcıları ve rolleri");
        await platformUsers.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateStorageUsageAsync()
    {
        SetPage(storageUsage, "Depolama Kullanımı", "Kiracı/uygulama bazlı senkronizasyon ve yedekleme depolama kullanımı");
        await storageUsage.RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Shows settingsView but reloads platformSettingsViewModel, the object that holds the settings
    /// data.
    /// </summary>
    private async Task NavigateSettingsAsync()
    {
        SetPage(settingsView, "Ayarlar", "API, bildirim, depolama politikası ve güvenlik ayarları");
        await platformSettingsViewModel.RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Only switches the page; nothing is loaded.
    /// </summary>
    private void NavigateAbout()
    {
        SetPage(aboutView, "Hakkında", "Sürüm ve uygulama bilgileri");
    }

    /// <summary>
    /// The report pages reload on every visit, so opening one again fetches fresh data.
    /// </summary>
    private async Task NavigateTenantReportAsync()
    {
        SetPage(tenantReport, "Kiracı Raporu", "Kiracı bazlı özet ve rapor çıktısı");
        await tenantReport.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateStorageReportAsync()
    {
        SetPage(storageReport, "Depolama Raporu", "Depolama sunucusu bazlı doluluk ve durum özeti");
        await storageReport.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateBlacklistAsync()
    {
        SetPage(blacklist, "Kara Liste", "Aktivasyon taleplerinde engellenen VKN/TC, e-posta ve telefon kayıtları");
        await blacklist.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateTenantOperationsSummaryAsync()
    {
        SetPage(tenantOperationsSummary, "Kiracı Operasyon Özeti", "Kiracı bazlı makine/kullanıcı/abonelik özeti");
        await tenantOperationsSummary.RefreshAsync().ConfigureAwait(true);
    }

    private async Task NavigateBillingSummaryReportAsync()
    {
        SetPage(billingSummaryReport, "Faturalama Özeti", "Kiracı bazlı abonelik ve gecikmiş ödeme özeti");
        await billingSummaryReport.RefreshAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// Every navigation goes through here, so the page and its title never get out of step. It runs
    /// before the awaited load, so if that load throws, the new page remains shown with whatever
    /// data it last held.
    /// </summary>
    private void SetPage(object viewModel, string title, string subtitle)
    {
        CurrentViewModel = viewModel;
        PageTitle = title;
        PageSubtitle = subtitle;
    }
}

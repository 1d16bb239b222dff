/*
 * Boots the WPF administration client. Main runs the Velopack hook and then starts the WPF
 * application, whose startup handler builds a generic host registering option stores, HTTP
 * directory services, dialogs with their factories, and page view models. Startup then moves
 * through a fixed chain of windows: a short splash while the global exception handler attaches, an
 * API address setup dialog when no base address is stored, a sign-in dialog, then the main window
 * and a reference data check. A failure anywhere in that chain closes the splash, reports the
 * innermost and outermost exceptions in a message box, and shuts down. The host field is shared
 * between startup, which builds it, and the exit handler, which stops and disposes it.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Infrastructure;
using Calritix.Backup.Platform.Ui.Activation;
using Calritix.Backup.Platform.Ui.Authentication;
using Calritix.Backup.Platform.Ui.ViewModels;
using Calritix.Backup.Platform.Ui.PaymentGateway;
using Calritix.Backup.Platform.Ui.Controls;
using Calritix.Backup.Platform.Ui.Currencies;
using Calritix.Platform.Common.Mvvm;
using Calritix.Backup.Platform.Ui.Countries;
using Calritix.Backup.Platform.Ui.Provisioning;
using Calritix.Backup.Platform.Ui.Tenants;
using Calritix.Backup.Platform.Ui.Startup;
using Calritix.Backup.Platform.Ui.Services;
using Calritix.Backup.Platform.Ui.Services.Http;
using Calritix.Backup.Platform.Ui.Settings;
using Calritix.Backup.Platform.Ui.Shell;
using Calritix.Backup.Platform.Ui.StorageServers;
using Calritix.Backup.Platform.Ui.StorageMigrations;
using Calritix.Backup.Platform.Ui.Products;
using Calritix.Backup.Platform.Ui.MaintenancePlans;
using Calritix.Backup.Platform.Ui.Regions;
using Calritix.Backup.Platform.Ui.Blacklist;
using Calritix.Backup.Platform.Ui.Categories;
using Calritix.Backup.Platform.Ui.PlatformUsers;
using Calritix.Backup.Platform.Ui.Subscriptions;
using Calritix.Backup.Platform.Ui.TenantMachines;
using Calritix.Backup.Platform.Ui.TenantUsers;
using Calritix.Backup.Platform.Ui.Common;
using Calritix.Backup.Platform.Ui.Views;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Shared.Ui;
using Syncfusion.Licensing;
using Velopack;
using WinApplication = System.Windows.Application;
using WinMessageBox = Calritix.Platform.MessageBox.Ui.AppMessageBox;
using WinMessageBoxButton = System.Windows.MessageBoxButton;
using WinMessageBoxImage = System.Windows.MessageBoxImage;
using WinMessageBoxResult = System.Windows.MessageBoxResult;
using WinShutdownMode = System.Windows.ShutdownMode;

namespace Calritix.Backup.Platform.Ui;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Stays null until Build succeeds in Application_Startup. OnExit relies on that to decide
    /// whether to stop and dispose it.
    /// </summary>
    private IHost? host;

    /// <summary>
    /// WPF requires the UI thread to be a single-threaded apartment, so the entry point carries
    /// this attribute before any window or dispatcher object is created.
    /// </summary>
    [STAThread]
    private static void Main(string[] args)
    {
        // Runs first, before any WPF object exists, so that a process started by Velopack for its
        // own install or update hooks can be handled and can end without the UI coming up.
        VelopackApp.Build().Run();

        // The App instance is created by hand because Main is written explicitly rather than
        // generated from the markup entry point.
        var app = new App();
        // Loads the markup-defined part of App, such as its resources, before Run starts the
        // dispatcher loop.
        app.InitializeComponent();
        // Run blocks until the application shuts down and raises Startup along the way, which is
        // where the rest of the boot sequence lives.
        app.Run();
    }

    /// <summary>
    /// Composes the text of the startup failure box. The first block is the innermost exception,
    /// which is usually the actionable cause. The second block is the exception that reached the
    /// catch. When ex has no inner exception, both blocks describe the same object.
    /// </summary>
    private static string BuildStartupErrorMessage(Exception ex)
    {
        // Walks the InnerException chain once, so the message can name the deepest cause even when
        // reflection or the host wrapped it several times.
        var root = FindRootException(ex);
        // The raw string literal strips the indentation up to the closing quotes, so the message
        // box shows flush-left lines with a blank line between the two blocks.
        return $"""
            Platform uygulaması başlatılırken beklenmeyen bir hata oluştu.

            Kök neden:
            {root.GetType().Name}: {root.Message}

            Üst hata:
            {ex.GetType().Name}: {ex.Message}
            """;
    }

    /// <summary>
    /// Returns the last exception in the InnerException chain. Example: a TargetInvocationException
    /// wrapping an InvalidOperationException wrapping a FileNotFoundException returns the
    /// FileNotFoundException. An exception with no inner exception returns itself. For an
    /// AggregateException, only InnerException is followed, which is its first inner exception.
    /// </summary>
    private static Exception FindRootException(Exception ex)
    {
        // Starts at the outer exception so the loop below never runs on null; ex itself is assumed
        // non-null, as the catch block always passes one.
        var current = ex;
        // The loop ends at the first exception whose InnerException is null; an exception chain
        // has no cycles, so the walk terminates.
        while (current.InnerException is not null)
        {
            current = current.InnerException;
        }

        // Either ex itself or its deepest inner exception, never null.
        return current;
    }

    /// <summary>
    /// Startup handler for the whole session. It is async void, so awaits inside it return control
    /// to the dispatcher while startup continues. The try block routes every failure, including
    /// those after an await, into the local catch rather than leaving them unobserved. The sequence
    /// order matters: the host must exist before any window is resolved, the API address must exist
    /// before sign-in, and sign-in must succeed before the host starts and the main window opens.
    /// </summary>
    private async void Application_Startup(object sender, System.Windows.StartupEventArgs e)
    {
        // Both this registration and the Language metadata override below run before the host
        // builds any window. The override reaches only elements created afterwards, and WPF
        // rejects a second override for the same type, so this handler must run once per process.
        SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
        // Bindings convert typed numbers and dates with the element's Language, which is en-US
        // unless set; the user's culture reads "19,99" as 19.99 rather than 1999.
        System.Windows.FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(System.Windows.FrameworkElement),
            new System.Windows.FrameworkPropertyMetadata(
                System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));
        // With the default OnLastWindowClose mode, closing the splash at a moment when no other
        // window is open would end the application. Explicit shutdown keeps the process alive
        // across the splash, setup and sign-in windows until Shutdown is called or the mode is
        // switched later.
        ShutdownMode = WinShutdownMode.OnExplicitShutdown;
        // Declared outside the try so the catch block can close the splash when a later step
        // throws.
        SplashWindow? splashWindow = null;

        // Covers host building, every startup window and the reference data check, so any
        // exception among them ends in the error message and Shutdown below.
        try
        {
            // The default builder receives the startup arguments, so command-line configuration
            // keys take part alongside its other configuration sources. The host is assigned to
            // the field only once Build returns, which is what the exit handler checks.
            host = Host.CreateDefaultBuilder(e.Args)
                .ConfigureServices((_, services) =>
                {
                    // Infrastructure registrations come first. Any later line that registers the
                    // same service type wins for single-service resolution, because the container
                    // returns the last registration.
                    services.AddCalritixBackupInfrastructure();
                    // The provisioning reader decrypts the settings file only once the host gives
                    // it the product's master key, the same one the settings screen encrypts with.
                    services.Configure<Calritix.Backup.Infrastructure.Provisioning.ProvisioningSettingsReaderOptions>(
                        options => options.MasterKey = MasterKeyProvider.Value);
                    // The persisted store is the one concrete singleton behind the two
                    // registrations that follow.
                    services.AddSingleton<PersistedPlatformApiOptionsStore>();
                    // Forwards to the registered store instead of naming an implementation type,
                    // so the interface resolves to that same object rather than a second store.
                    services.AddSingleton<IPlatformApiOptionsStore>(provider => provider.GetRequiredService<PersistedPlatformApiOptionsStore>());
                    // Also forwarded to the same store, so consumers of
                    // IOptions<PlatformApiOptions> and of IPlatformApiOptionsStore get the same
                    // instance; startup later reads Current from it to decide whether first-run
                    // setup is needed.
                    services.AddSingleton<IOptions<PlatformApiOptions>>(provider => provider.GetRequiredService<PersistedPlatformApiOptionsStore>());
                    // A single handler instance is resolved and attached to the Application during
                    // startup.
                    services.AddSingleton<GlobalExceptionHandler>();
                    services.AddSingleton<ApplicationVersionProvider>();
                    // Built here with a fixed argument rather than by the container, so the
                    // container does not resolve constructor dependencies for it, and every
                    // consumer shares this one object.
                    services.AddSingleton(new ThemePreferenceStore("Platform.Ui"));
                    // One theme manager is shared by startup and anything else that resolves it,
                    // so each window is themed from the same state.
                    services.AddSingleton<WindowThemeManager>();
                    // Consumers depend on the interface, and the container maps it to a single
                    // BusyOverlayService instance.
                    services.AddSingleton<IBusyOverlayService, BusyOverlayService>();
                    services.AddSingleton<LoginPreferenceStore>();
                    // Each line in this run pairs a service interface with its HTTP implementation
                    // through the same extension, so every remote directory service is registered
                    // the same way; adding a service means adding one more line of this form.
                    services.AddPlatformAuthorizedHttpClient<ITenantDirectoryService, HttpTenantDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ITenantMachineDirectoryService, HttpTenantMachineDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ITenantUserDirectoryService, HttpTenantUserDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ISubscriptionDirectoryService, HttpSubscriptionDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IPaymentDirectoryService, HttpPaymentDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IActivationRequestService, HttpActivationRequestService>();
                    services.AddPlatformAuthorizedHttpClient<IProductSigningPublicKeyService, HttpProductSigningPublicKeyService>();
                    services.AddPlatformAuthorizedHttpClient<IPlatformUserDirectoryService, HttpPlatformUserDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IStorageUsageService, HttpStorageUsageService>();
                    services.AddPlatformAuthorizedHttpClient<IUserLimitValidationService, HttpUserLimitValidationService>();
                    services.AddPlatformAuthorizedHttpClient<INotificationHistoryService, HttpNotificationHistoryService>();
                    services.AddPlatformAuthorizedHttpClient<IProductDirectoryService, HttpProductDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IStorageServerDirectoryService, HttpStorageServerDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IRegionDirectoryService, HttpRegionDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IBlacklistDirectoryService, HttpBlacklistDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<IPaymentGatewayDirectoryService, HttpPaymentGatewayDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ICountryDirectoryService, HttpCountryDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ICurrencyDirectoryService, HttpCurrencyDirectoryService>();
                    services.AddPlatformAuthorizedHttpClient<ISubscriptionDataDeletionQueueService, HttpSubscriptionDataDeletionQueueService>();
                    services.AddPlatformAuthorizedHttpClient<IStorageMigrationService, HttpStorageMigrationService>();
                    services.AddPlatformAuthorizedHttpClient<IPlatformMaintenancePlanService, HttpPlatformMaintenancePlanService>();
                    services.AddPlatformAuthorizedHttpClient<IPlatformProfileService, HttpPlatformProfileService>();
                    // Each dialog from here on is registered as a triple: a transient view model,
                    // a transient dialog, and a Func factory for the dialog. A WPF window cannot
                    // be shown again once closed. A consumer that injects the factory can
                    // therefore open a fresh dialog each time, while injecting the dialog itself
                    // would give that consumer a single instance.
                    services.AddTransient<ApproveActivationRequestViewModel>();
                    services.AddTransient<ApproveActivationRequestDialog>();
                    // The lambda captures the root provider, so every call to the factory resolves
                    // a new transient dialog along with whatever transient dependencies its
                    // constructor asks for.
                    services.AddTransient<Func<ApproveActivationRequestDialog>>(provider => () => provider.GetRequiredService<ApproveActivationRequestDialog>());
                    services.AddTransient<ActivationImportPreviewViewModel>();
                    services.AddTransient<ActivationImportPreviewDialog>();
                    services.AddTransient<Func<ActivationImportPreviewDialog>>(provider => () => provider.GetRequiredService<ActivationImportPreviewDialog>());
                    services.AddTransient<TextInputViewModel>();
                    services.AddTransient<TextInputDialog>();
                    services.AddTransient<Func<TextInputDialog>>(provider => () => provider.GetRequiredService<TextInputDialog>());
                    // Qualified names such as Tenants.X resolve relative to the current namespace,
                    // Calritix.Backup.Platform.Ui, so they reach the feature namespaces whether or
                    // not a using directive exists for them.
                    services.AddTransient<Tenants.TenantEditViewModel>();
                    services.AddTransient<Tenants.TenantEditDialog>();
                    services.AddTransient<Func<Tenants.TenantEditDialog>>(provider => () => provider.GetRequiredService<Tenants.TenantEditDialog>());
                    services.AddTransient<Tenants.TenantDeactivateViewModel>();
                    services.AddTransient<Tenants.TenantDeactivateDialog>();
                    services.AddTransient<Func<Tenants.TenantDeactivateDialog>>(provider => () => provider.GetRequiredService<Tenants.TenantDeactivateDialog>());
                    services.AddTransient<Tenants.TenantHardDeleteViewModel>();
                    services.AddTransient<Tenants.TenantHardDeleteDialog>();
                    services.AddTransient<Func<Tenants.TenantHardDeleteDialog>>(provider => () => provider.GetRequiredService<Tenants.TenantHardDeleteDialog>());
                    services.AddTransient<Tenants.TenantActivationIssueViewModel>();
                    services.AddTransient<Tenants.TenantActivationIssueDialog>();
                    services.AddTransient<Func<Tenants.TenantActivationIssueDialog>>(provider => () => provider.GetRequiredService<Tenants.TenantActivationIssueDialog>());
                    services.AddTransient<Tenants.ActivationKeyGeneratedViewModel>();
                    services.AddTransient<Tenants.ActivationKeyGeneratedDialog>();
                    services.AddTransient<Func<Tenants.ActivationKeyGeneratedDialog>>(provider => () => provider.GetRequiredService<Tenants.ActivationKeyGeneratedDialog>());
                    services.AddTransient<TenantMachines.TenantMachineSuspendViewModel>();
                    services.AddTransient<TenantMachines.TenantMachineSuspendDialog>();
                    services.AddTransient<Func<TenantMachines.TenantMachineSuspendDialog>>(provider => () => provider.GetRequiredService<TenantMachines.TenantMachineSuspendDialog>());
                    services.AddTransient<TenantMachines.TenantMachineDeleteViewModel>();
                    services.AddTransient<TenantMachines.TenantMachineDeleteDialog>();
                    services.AddTransient<Func<TenantMachines.TenantMachineDeleteDialog>>(provider => () => provider.GetRequiredService<TenantMachines.TenantMachineDeleteDialog>());
                    services.AddTransient<Subscriptions.SubscriptionAddViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionAddDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionAddDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionAddDialog>());
                    services.AddTransient<Subscriptions.SubscriptionEditViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionEditDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionEditDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionEditDialog>());
                    services.AddTransient<Subscriptions.SubscriptionDeleteViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionDeleteDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionDeleteDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionDeleteDialog>());
                    services.AddTransient<Subscriptions.SubscriptionRenewViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionRenewDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionRenewDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionRenewDialog>());
                    services.AddTransient<Subscriptions.SubscriptionCancelViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionCancelDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionCancelDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionCancelDialog>());
                    services.AddTransient<Subscriptions.SubscriptionActivationKeysGeneratedViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionActivationKeysGeneratedDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionActivationKeysGeneratedDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionActivationKeysGeneratedDialog>());
                    services.AddTransient<StorageMigrations.StorageMigrationScheduleViewModel>();
                    services.AddTransient<StorageMigrations.StorageMigrationScheduleDialog>();
                    services.AddTransient<Func<StorageMigrations.StorageMigrationScheduleDialog>>(provider => () => provider.GetRequiredService<StorageMigrations.StorageMigrationScheduleDialog>());
                    services.AddTransient<StorageMigrations.StorageMigrationCancelViewModel>();
                    services.AddTransient<StorageMigrations.StorageMigrationCancelDialog>();
                    services.AddTransient<Func<StorageMigrations.StorageMigrationCancelDialog>>(provider => () => provider.GetRequiredService<StorageMigrations.StorageMigrationCancelDialog>());
                    services.AddTransient<MaintenancePlans.PlatformMaintenancePlanEditViewModel>();
                    services.AddTransient<MaintenancePlans.PlatformMaintenancePlanEditDialog>();
                    services.AddTransient<Func<MaintenancePlans.PlatformMaintenancePlanEditDialog>>(provider => () => provider.GetRequiredService<MaintenancePlans.PlatformMaintenancePlanEditDialog>());
                    services.AddTransient<MaintenancePlans.PlatformMaintenancePlanCancelViewModel>();
                    services.AddTransient<MaintenancePlans.PlatformMaintenancePlanCancelDialog>();
                    services.AddTransient<Func<MaintenancePlans.PlatformMaintenancePlanCancelDialog>>(provider => () => provider.GetRequiredService<MaintenancePlans.PlatformMaintenancePlanCancelDialog>());
                    services.AddTransient<ConfirmActionViewModel>();
                    services.AddTransient<ConfirmActionDialog>();
                    services.AddTransient<Func<ConfirmActionDialog>>(provider => () => provider.GetRequiredService<ConfirmActionDialog>());
                    // Notifications has no using directive above; the qualified name is what
                    // brings its types in.
                    services.AddTransient<Notifications.NotificationHistoryViewModel>();
                    services.AddTransient<Notifications.NotificationHistoryDialog>();
                    services.AddTransient<Func<Notifications.NotificationHistoryDialog>>(provider => () => provider.GetRequiredService<Notifications.NotificationHistoryDialog>());
                    services.AddTransient<Subscriptions.SubscriptionPendingDeletionApproveViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionPendingDeletionApproveDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionPendingDeletionApproveDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionPendingDeletionApproveDialog>());
                    services.AddTransient<Subscriptions.PaymentAddViewModel>();
                    services.AddTransient<Subscriptions.PaymentAddDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentAddDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentAddDialog>());
                    services.AddTransient<Subscriptions.PaymentDocumentUploadViewModel>();
                    services.AddTransient<Subscriptions.PaymentDocumentUploadDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentDocumentUploadDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentDocumentUploadDialog>());
                    services.AddTransient<Subscriptions.PaymentsViewModel>();
                    services.AddTransient<Subscriptions.PaymentsDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentsDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentsDialog>());
                    services.AddTransient<Subscriptions.SubscriptionAgreementsViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionAgreementsDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionAgreementsDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionAgreementsDialog>());
                    services.AddTransient<Subscriptions.SubscriptionAgreementPublishViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionAgreementPublishDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionAgreementPublishDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionAgreementPublishDialog>());
                    services.AddTransient<Subscriptions.SubscriptionAgreementViewViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionAgreementViewDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionAgreementViewDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionAgreementViewDialog>());
                    services.AddTransient<Subscriptions.SubscriptionAgreementDeleteViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionAgreementDeleteDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionAgreementDeleteDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionAgreementDeleteDialog>());
                    services.AddTransient<Subscriptions.PaymentEditViewModel>();
                    services.AddTransient<Subscriptions.PaymentEditDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentEditDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentEditDialog>());
                    services.AddTransient<Subscriptions.PaymentDeleteViewModel>();
                    services.AddTransient<Subscriptions.PaymentDeleteDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentDeleteDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentDeleteDialog>());
                    services.AddTransient<Subscriptions.PaymentRejectViewModel>();
                    services.AddTransient<Subscriptions.PaymentRejectDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentRejectDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentRejectDialog>());
                    services.AddTransient<Subscriptions.PaymentMarkPaidViewModel>();
                    services.AddTransient<Subscriptions.PaymentMarkPaidDialog>();
                    services.AddTransient<Func<Subscriptions.PaymentMarkPaidDialog>>(provider => () => provider.GetRequiredService<Subscriptions.PaymentMarkPaidDialog>());
                    services.AddTransient<Subscriptions.SubscriptionPauseViewModel>();
                    services.AddTransient<Subscriptions.SubscriptionPauseDialog>();
                    services.AddTransient<Func<Subscriptions.SubscriptionPauseDialog>>(provider => () => provider.GetRequiredService<Subscriptions.SubscriptionPauseDialog>());
                    services.AddTransient<TenantUsers.TenantUserSuspendViewModel>();
                    services.AddTransient<TenantUsers.TenantUserSuspendDialog>();
                    services.AddTransient<Func<TenantUsers.TenantUserSuspendDialog>>(provider => () => provider.GetRequiredService<TenantUsers.TenantUserSuspendDialog>());
                    services.AddTransient<Products.ProductEditViewModel>();
                    services.AddTransient<Products.ProductEditDialog>();
                    services.AddTransient<Func<Products.ProductEditDialog>>(provider => () => provider.GetRequiredService<Products.ProductEditDialog>());
                    services.AddTransient<Products.ProductStatusViewModel>();
                    services.AddTransient<Products.ProductStatusDialog>();
                    services.AddTransient<Func<Products.ProductStatusDialog>>(provider => () => provider.GetRequiredService<Products.ProductStatusDialog>());
                    services.AddTransient<Products.ProductDeleteViewModel>();
                    services.AddTransient<Products.ProductDeleteDialog>();
                    services.AddTransient<Func<Products.ProductDeleteDialog>>(provider => () => provider.GetRequiredService<Products.ProductDeleteDialog>());
                    services.AddTransient<Products.ProductVersionsViewModel>();
                    services.AddTransient<Products.ProductVersionsDialog>();
                    services.AddTransient<Func<Products.ProductVersionsDialog>>(provider => () => provider.GetRequiredService<Products.ProductVersionsDialog>());
                    services.AddTransient<Products.ProductPricesViewModel>();
                    services.AddTransient<Products.ProductPricesDialog>();
                    services.AddTransient<Func<Products.ProductPricesDialog>>(provider => () => provider.GetRequiredService<Products.ProductPricesDialog>());
                    services.AddTransient<Products.ProductPriceAddViewModel>();
                    services.AddTransient<Products.ProductPriceAddDialog>();
                    services.AddTransient<Func<Products.ProductPriceAddDialog>>(provider => () => provider.GetRequiredService<Products.ProductPriceAddDialog>());
                    services.AddTransient<Products.ProductPriceEditViewModel>();
                    services.AddTransient<Products.ProductPriceEditDialog>();
                    services.AddTransient<Func<Products.ProductPriceEditDialog>>(provider => () => provider.GetRequiredService<Products.ProductPriceEditDialog>());
                    services.AddTransient<Products.ProductPriceDeleteViewModel>();
                    services.AddTransient<Products.ProductPriceDeleteDialog>();
                    services.AddTransient<Func<Products.ProductPriceDeleteDialog>>(provider => () => provider.GetRequiredService<Products.ProductPriceDeleteDialog>());
                    services.AddTransient<Products.ProductSaveConfirmationViewModel>();
                    services.AddTransient<Products.ProductSaveConfirmationDialog>();
                    services.AddTransient<Func<Products.ProductSaveConfirmationDialog>>(provider => () => provider.GetRequiredService<Products.ProductSaveConfirmationDialog>());
                    // Transient and resolved once, after the main window is shown, to run the
                    // reference data check; it has no factory because nothing opens it repeatedly.
                    services.AddTransient<Startup.StartupReferenceDataChecker>();
                    services.AddTransient<Products.ProductVersionPublishViewModel>();
                    services.AddTransient<Products.ProductVersionPublishDialog>();
                    services.AddTransient<Func<Products.ProductVersionPublishDialog>>(provider => () => provider.GetRequiredService<Products.ProductVersionPublishDialog>());
                    services.AddTransient<Products.ProductVersionEditViewModel>();
                    services.AddTransient<Products.ProductVersionEditDialog>();
                    services.AddTransient<Func<Products.ProductVersionEditDialog>>(provider => () => provider.GetRequiredService<Products.ProductVersionEditDialog>());
                    services.AddTransient<Products.ProductVersionDeleteViewModel>();
                    services.AddTransient<Products.ProductVersionDeleteDialog>();
                    services.AddTransient<Func<Products.ProductVersionDeleteDialog>>(provider => () => provider.GetRequiredService<Products.ProductVersionDeleteDialog>());
                    services.AddTransient<StorageServers.StorageServerEditViewModel>();
                    services.AddTransient<StorageServers.StorageServerEditDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerEditDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerEditDialog>());
                    services.AddTransient<StorageServers.StorageServerStatusViewModel>();
                    services.AddTransient<StorageServers.StorageServerStatusDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerStatusDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerStatusDialog>());
                    services.AddTransient<StorageServers.StorageServerMaintenanceViewModel>();
                    services.AddTransient<StorageServers.StorageServerMaintenanceDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerMaintenanceDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerMaintenanceDialog>());
                    services.AddTransient<StorageServers.StorageServerDeleteViewModel>();
                    services.AddTransient<StorageServers.StorageServerDeleteDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerDeleteDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerDeleteDialog>());
                    services.AddTransient<StorageServers.StorageServerCapacityIncreaseViewModel>();
                    services.AddTransient<StorageServers.StorageServerCapacityIncreaseDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerCapacityIncreaseDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerCapacityIncreaseDialog>());
                    services.AddTransient<StorageServers.StorageServerCapacityHistoryViewModel>();
                    services.AddTransient<StorageServers.StorageServerCapacityHistoryDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerCapacityHistoryDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerCapacityHistoryDialog>());
                    services.AddTransient<StorageServers.StorageServerCapacityEditViewModel>();
                    services.AddTransient<StorageServers.StorageServerCapacityEditDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerCapacityEditDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerCapacityEditDialog>());
                    services.AddTransient<StorageServers.StorageServerCapacityDeleteViewModel>();
                    services.AddTransient<StorageServers.StorageServerCapacityDeleteDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerCapacityDeleteDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerCapacityDeleteDialog>());
                    services.AddTransient<StorageServers.StorageServerAssignedTenantsViewModel>();
                    services.AddTransient<StorageServers.StorageServerAssignedTenantsDialog>();
                    services.AddTransient<Func<StorageServers.StorageServerAssignedTenantsDialog>>(provider => () => provider.GetRequiredService<StorageServers.StorageServerAssignedTenantsDialog>());
                    services.AddTransient<Regions.RegionEditViewModel>();
                    services.AddTransient<Regions.RegionEditDialog>();
                    services.AddTransient<Func<Regions.RegionEditDialog>>(provider => () => provider.GetRequiredService<Regions.RegionEditDialog>());
                    services.AddTransient<Regions.RegionDeleteViewModel>();
                    services.AddTransient<Regions.RegionDeleteDialog>();
                    services.AddTransient<Func<Regions.RegionDeleteDialog>>(provider => () => provider.GetRequiredService<Regions.RegionDeleteDialog>());
                    services.AddTransient<Blacklist.BlacklistAddViewModel>();
                    services.AddTransient<Blacklist.BlacklistAddDialog>();
                    services.AddTransient<Func<Blacklist.BlacklistAddDialog>>(provider => () => provider.GetRequiredService<Blacklist.BlacklistAddDialog>());
                    services.AddTransient<Blacklist.BlacklistDeleteViewModel>();
                    services.AddTransient<Blacklist.BlacklistDeleteDialog>();
                    services.AddTransient<Func<Blacklist.BlacklistDeleteDialog>>(provider => () => provider.GetRequiredService<Blacklist.BlacklistDeleteDialog>());
                    services.AddTransient<Blacklist.BlacklistActivityViewModel>();
                    services.AddTransient<Blacklist.BlacklistActivityDialog>();
                    services.AddTransient<Func<Blacklist.BlacklistActivityDialog>>(provider => () => provider.GetRequiredService<Blacklist.BlacklistActivityDialog>());
                    services.AddTransient<PaymentGateway.PaymentMethodEditViewModel>();
                    services.AddTransient<PaymentGateway.PaymentMethodEditDialog>();
                    services.AddTransient<Func<PaymentGateway.PaymentMethodEditDialog>>(provider => () => provider.GetRequiredService<PaymentGateway.PaymentMethodEditDialog>());
                    services.AddTransient<PaymentGateway.PaymentGatewayProviderEditViewModel>();
                    services.AddTransient<PaymentGateway.PaymentGatewayProviderEditDialog>();
                    services.AddTransient<Func<PaymentGateway.PaymentGatewayProviderEditDialog>>(provider => () => provider.GetRequiredService<PaymentGateway.PaymentGatewayProviderEditDialog>());
                    services.AddTransient<PaymentGateway.PaymentGatewayProviderDeleteViewModel>();
                    services.AddTransient<PaymentGateway.PaymentGatewayProviderDeleteDialog>();
                    services.AddTransient<Func<PaymentGateway.PaymentGatewayProviderDeleteDialog>>(provider => () => provider.GetRequiredService<PaymentGateway.PaymentGatewayProviderDeleteDialog>());
                    services.AddTransient<Currencies.CurrencyEditViewModel>();
                    services.AddTransient<Currencies.CurrencyEditDialog>();
                    services.AddTransient<Func<Currencies.CurrencyEditDialog>>(provider => () => provider.GetRequiredService<Currencies.CurrencyEditDialog>());
                    services.AddTransient<Currencies.CurrencyDeleteViewModel>();
                    services.AddTransient<Currencies.CurrencyDeleteDialog>();
                    services.AddTransient<Func<Currencies.CurrencyDeleteDialog>>(provider => () => provider.GetRequiredService<Currencies.CurrencyDeleteDialog>());
                    services.AddTransient<Currencies.CurrencyExchangeRateEditViewModel>();
                    services.AddTransient<Currencies.CurrencyExchangeRateEditDialog>();
                    services.AddTransient<Func<Currencies.CurrencyExchangeRateEditDialog>>(provider => () => provider.GetRequiredService<Currencies.CurrencyExchangeRateEditDialog>());
                    services.AddTransient<Currencies.CurrencyExchangeRateAmountEditViewModel>();
                    services.AddTransient<Currencies.CurrencyExchangeRateAmountEditDialog>();
                    services.AddTransient<Func<Currencies.CurrencyExchangeRateAmountEditDialog>>(provider => () => provider.GetRequiredService<Currencies.CurrencyExchangeRateAmountEditDialog>());
                    services.AddTransient<Currencies.CurrencyExchangeRateDeleteViewModel>();
                    services.AddTransient<Currencies.CurrencyExchangeRateDeleteDialog>();
                    services.AddTransient<Func<Currencies.CurrencyExchangeRateDeleteDialog>>(provider => () => provider.GetRequiredService<Currencies.CurrencyExchangeRateDeleteDialog>());
                    services.AddTransient<PlatformUsers.PlatformUserEditViewModel>();
                    services.AddTransient<PlatformUsers.PlatformUserEditDialog>();
                    services.AddTransient<Func<PlatformUsers.PlatformUserEditDialog>>(provider => () => provider.GetRequiredService<PlatformUsers.PlatformUserEditDialog>());
                    services.AddTransient<PlatformUsers.PlatformUserDeleteViewModel>();
                    services.AddTransient<PlatformUsers.PlatformUserDeleteDialog>();
                    services.AddTransient<Func<PlatformUsers.PlatformUserDeleteDialog>>(provider => () => provider.GetRequiredService<PlatformUsers.PlatformUserDeleteDialog>());
                    services.AddTransient<Categories.ProductCategoryEditViewModel>();
                    services.AddTransient<Categories.ProductCategoryEditDialog>();
                    services.AddTransient<Func<Categories.ProductCategoryEditDialog>>(provider => () => provider.GetRequiredService<Categories.ProductCategoryEditDialog>());
                    services.AddTransient<Categories.ProductCategoryStatusViewModel>();
                    services.AddTransient<Categories.ProductCategoryStatusDialog>();
                    services.AddTransient<Func<Categories.ProductCategoryStatusDialog>>(provider => () => provider.GetRequiredService<Categories.ProductCategoryStatusDialog>());
                    services.AddTransient<Categories.ProductCategoryDeleteViewModel>();
                    services.AddTransient<Categories.ProductCategoryDeleteDialog>();
                    services.AddTransient<Func<Categories.ProductCategoryDeleteDialog>>(provider => () => provider.GetRequiredService<Categories.ProductCategoryDeleteDialog>());
                    services.AddTransient<Countries.CountryEditViewModel>();
                    services.AddTransient<Countries.CountryEditDialog>();
                    services.AddTransient<Func<Countries.CountryEditDialog>>(provider => () => provider.GetRequiredService<Countries.CountryEditDialog>());
                    services.AddTransient<Countries.CountryDeleteViewModel>();
                    services.AddTransient<Countries.CountryDeleteDialog>();
                    services.AddTransient<Func<Countries.CountryDeleteDialog>>(provider => () => provider.GetRequiredService<Countries.CountryDeleteDialog>());
                    services.AddTransient<Countries.ProvinceEditViewModel>();
                    services.AddTransient<Countries.ProvinceEditDialog>();
                    services.AddTransient<Func<Countries.ProvinceEditDialog>>(provider => () => provider.GetRequiredService<Countries.ProvinceEditDialog>());
                    services.AddTransient<Countries.ProvinceDeleteViewModel>();
                    services.AddTransient<Countries.ProvinceDeleteDialog>();
                    services.AddTransient<Func<Countries.ProvinceDeleteDialog>>(provider => () => provider.GetRequiredService<Countries.ProvinceDeleteDialog>());
                    services.AddTransient<Countries.DistrictEditViewModel>();
                    services.AddTransient<Countries.DistrictEditDialog>();
                    services.AddTransient<Func<Countries.DistrictEditDialog>>(provider => () => provider.GetRequiredService<Countries.DistrictEditDialog>());
                    services.AddTransient<Countries.DistrictDeleteViewModel>();
                    services.AddTransient<Countries.DistrictDeleteDialog>();
                    services.AddTransient<Func<Countries.DistrictDeleteDialog>>(provider => () => provider.GetRequiredService<Countries.DistrictDeleteDialog>());
                    services.AddTransient<Countries.DistrictsViewModel>();
                    services.AddTransient<Countries.DistrictsDialog>();
                    services.AddTransient<Func<Countries.DistrictsDialog>>(provider => () => provider.GetRequiredService<Countries.DistrictsDialog>());
                    services.AddTransient<Countries.ProvincesViewModel>();
                    services.AddTransient<Countries.ProvincesDialog>();
                    services.AddTransient<Func<Countries.ProvincesDialog>>(provider => () => provider.GetRequiredService<Countries.ProvincesDialog>());
                    // Settings service, provisioning file store and provisioning publish service
                    // are registered here, after the dialogs. Registration order does not affect
                    // resolution, except where the same service type is registered twice.
                    services.AddPlatformAuthorizedHttpClient<IPlatformSettingsService, HttpPlatformSettingsService>();
                    // Singleton, so every consumer of the provisioning file store shares one
                    // instance.
                    services.AddSingleton<ProvisioningFileSettingsStore>();
                    services.AddPlatformAuthorizedHttpClient<IProvisioningPublishService, HttpProvisioningPublishService>();
                    // Page view models are singletons. Every resolution within the host's lifetime
                    // returns the same instance, and any data or selection a page view model holds
                    // lasts until the host is disposed.
                    services.AddSingleton<ViewModels.DashboardViewModel>();
                    services.AddSingleton<ViewModels.TenantsViewModel>();
                    services.AddSingleton<ViewModels.TenantMachinesViewModel>();
                    services.AddSingleton<ViewModels.SubscriptionsViewModel>();
                    services.AddSingleton<ViewModels.PaymentsPageViewModel>();
                    services.AddSingleton<ViewModels.TenantUsersViewModel>();
                    services.AddSingleton<ViewModels.ProductsViewModel>();
                    services.AddSingleton<ViewModels.StorageServersViewModel>();
                    services.AddSingleton<ViewModels.RegionsViewModel>();
                    services.AddSingleton<ViewModels.BlacklistViewModel>();
                    services.AddSingleton<ViewModels.SubscriptionPendingDeletionViewModel>();
                    services.AddSingleton<ViewModels.StorageMigrationsViewModel>();
                    services.AddSingleton<ViewModels.PlatformMaintenancePlansViewModel>();
                    services.AddSingleton<ViewModels.PaymentGatewayViewModel>();
                    services.AddSingleton<ViewModels.CountriesViewModel>();
                    services.AddSingleton<ViewModels.CurrenciesViewModel>();
                    services.AddSingleton<ViewModels.CurrencyExchangeRatesViewModel>();
                    services.AddSingleton<ViewModels.CategoriesViewModel>();
                    services.AddSingleton<ViewModels.ActivationViewModel>();
                    services.AddSingleton<ViewModels.PlatformUsersViewModel>();
                    services.AddSingleton<ViewModels.StorageUsageViewModel>();
                    services.AddSingleton<ViewModels.ValidationReportViewModel>();
                    services.AddSingleton<ViewModels.TenantReportViewModel>();
                    services.AddSingleton<ViewModels.TenantOperationsSummaryViewModel>();
                    services.AddSingleton<ViewModels.BillingSummaryReportViewModel>();
                    services.AddSingleton<ViewModels.StorageReportViewModel>();
                    services.AddSingleton<ViewModels.ProfileViewModel>();
                    services.AddSingleton<ViewModels.ChangePasswordViewModel>();
                    // Transient, so each SignInWindow resolved at startup gets its own view model.
                    services.AddTransient<SignInViewModel>();
                    // Bootstrap admin and WhatsApp pairing dialogs follow the same view model,
                    // dialog and factory triple as the feature dialogs above.
                    services.AddTransient<BootstrapAdminViewModel>();
                    services.AddTransient<BootstrapAdminDialog>();
                    services.AddTransient<Func<BootstrapAdminDialog>>(provider => () => provider.GetRequiredService<BootstrapAdminDialog>());
                    services.AddTransient<WhatsAppPairingViewModel>();
                    services.AddTransient<WhatsAppPairingDialog>();
                    services.AddTransient<Func<WhatsAppPairingDialog>>(provider => () => provider.GetRequiredService<WhatsAppPairingDialog>());
                    // The settings and about views are singleton UI elements. A WPF element can
                    // have only one logical parent at a time, so each view can sit in only one
                    // place in the window tree at once.
                    services.AddSingleton<PlatformSettingsViewModel>();
                    services.AddSingleton<SettingsView>();
                    services.AddSingleton<AboutViewModel>();
                    services.AddSingleton<AboutView>();
                    // The main window and its view model are singletons, so the window resolved
                    // after sign-in is the same instance anything else in the container would
                    // receive.
                    services.AddSingleton<MainWindowViewModel>();
                    // Sign-in and splash windows are transient because each is resolved once per
                    // startup and closed afterwards.
                    services.AddTransient<SignInWindow>();
                    services.AddTransient<SplashWindow>();
                    // Resolving MainWindow constructs it along with its singleton dependencies,
                    // which happens only after sign-in succeeds.
                    services.AddSingleton<MainWindow>();
                    // The setup window and its view model are transient and are resolved only when
                    // no API base address is stored.
                    services.AddTransient<FirstRunApiSetupViewModel>();
                    services.AddTransient<FirstRunApiSetupWindow>();
                })
                .Build();

            // Resolved once and reused for every window in this method, so the splash, setup,
            // sign-in and main windows are all themed by the same manager.
            var themeManager = host.Services.GetRequiredService<WindowThemeManager>();
            // This is the first window created on the UI thread, which WPF automatically records
            // as Application.MainWindow until the explicit assignment further down.
            splashWindow = host.Services.GetRequiredService<SplashWindow>();
            // Applies the saved theme before the splash is shown, so it never appears in the
            // default look. Awaiting resumes on the UI thread because the dispatcher supplies the
            // synchronization context.
            await themeManager.ApplySavedAsync(splashWindow);
            // Shown without an owner; ShutdownMode is explicit, so this window's lifetime does not
            // decide the process's.
            splashWindow.Show();
            // Forces a synchronous measure and arrange pass so the splash has its final size and
            // layout before the work below runs.
            splashWindow.UpdateLayout();
            // Attaching comes after the host is built because the handler is a container service.
            // Exceptions raised before this point are handled only by the catch block of this
            // method.
            host.Services.GetRequiredService<GlobalExceptionHandler>().Attach(this);
            // Closed before any modal dialog opens. With explicit shutdown, closing this sole
            // window does not end the application.
            splashWindow.Close();

            // A null base address means no API endpoint has been stored yet, for example on a
            // first launch, so the user must supply one before sign-in can reach the server.
            if (host.Services.GetRequiredService<IPlatformApiOptionsStore>().Current.BaseAddress == null)
            {
                // Resolved inside the branch so the setup window and its view model are built only
                // when needed.
                var apiSetupWindow = host.Services.GetRequiredService<FirstRunApiSetupWindow>();
                // ApplyCurrent is synchronous and reuses the theme already loaded for the splash,
                // so the saved preference is not read again.
                themeManager.ApplyCurrent(apiSetupWindow);
                // ShowDialog returns a nullable bool. Anything other than true, whether false or
                // null from closing the window without setting DialogResult, counts as cancelling
                // setup.
                if (apiSetupWindow.ShowDialog() != true)
                {
                    // An explicit Shutdown is required here because the shutdown mode ignores
                    // window closes. The host is already built and assigned, so the exit handler
                    // still finds it.
                    Shutdown();
                    // Returning skips sign-in and the main window; the host stays unstarted.
                    return;
                }
            }

            // Resolved only after any setup dialog has closed, so the sign-in window and its view
            // model are created after a base address has been entered.
            var signInWindow = host.Services.GetRequiredService<SignInWindow>();
            themeManager.ApplyCurrent(signInWindow);
            // The same nullable rule applies: only a true result, set by a successful sign-in,
            // lets startup continue.
            if (signInWindow.ShowDialog() != true)
            {
                // Cancelling sign-in ends the application the same way as cancelling setup.
                Shutdown();
                // Leaves the host built but never started.
                return;
            }

            // The host starts only after a successful sign-in, so hosted services registered in
            // the container do not run during setup or sign-in. Start is synchronous and blocks
            // the UI thread until their start-up completes.
            host.Start();
            // Returns the singleton main window, constructing it and its singleton view models on
            // first resolution.
            var window = host.Services.GetRequiredService<MainWindow>();
            // Themes the main window before it is shown, for the same reason as the dialogs above.
            themeManager.ApplyCurrent(window);
            // WPF recorded the splash, the first window created, as MainWindow. Reassigning it
            // here is what lets the shutdown mode on the next line track the real main window.
            MainWindow = window;
            // From now on, closing the main window ends the application, replacing the explicit
            // shutdown mode used during the dialogs.
            ShutdownMode = WinShutdownMode.OnMainWindowClose;
            // Shown before the check so the check can run against a visible window, which is
            // passed to it.
            window.Show();
            // Awaited inside the try, so an exception from the check still reaches the catch below
            // and shuts the app down even though the main window is already open.
            await host.Services.GetRequiredService<StartupReferenceDataChecker>().CheckAsync(window);
        }
        catch (Exception ex)
        {
            // The splash may already be closed or never have been created, so closing it is
            // wrapped in its own try.
            try
            {
                // A failure while closing is swallowed by the empty catch so it cannot stop the
                // error message from being shown.
                splashWindow?.Close();
            }
            catch
            {
            }

            // Shows the root cause and the outer exception from BuildStartupErrorMessage, with an
            // OK button and an error icon. The call is modal, so Shutdown runs only after the user
            // dismisses it.
            WinMessageBox.Show(
                BuildStartupErrorMessage(ex),
                "Uygulama Başlatılamadı",
                WinMessageBoxButton.OK,
                WinMessageBoxImage.Error);
            // Needed because the shutdown mode may still be explicit; when the failure came after
            // the main window opened, this also closes it.
            Shutdown();
        }
    }

    /// <summary>
    /// Stops and disposes the host at exit, but only when Build succeeded, since the field stays
    /// null otherwise. This includes runs that ended at setup or sign-in, where the host was built
    /// but never started.
    /// </summary>
    protected async void OnExit(object sender, System.Windows.ExitEventArgs e)
    {
        // A null host means Build threw, or exit came before it, and there is nothing to release.
        if (host != null)
        {
            // The TimeSpan overload cancels the stop after five seconds, which bounds how long
            // hosted services get to shut down. ConfigureAwait(false) lets the continuation run
            // off the UI thread.
            await host.StopAsync(TimeSpan.FromSeconds(5))
                .ConfigureAwait(false);
            // Disposing the host also disposes the container and the disposable services it
            // created, after the stop attempt has finished or timed out.
            host.Dispose();
        }
    }
}

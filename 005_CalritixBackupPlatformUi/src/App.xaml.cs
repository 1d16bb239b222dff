/*
 * Builds and starts the generic host behind the WPF platform UI when the application starts up.
 * Configuration is layered from an optional shared directory and then the application's own Config
 * folder. Logging goes to the console and, on Windows, to the event log. Options, singleton
 * services and a long set of dialog factories are registered, and then the service collection is
 * handed to the infrastructure layer. Building and starting the host both happen inside one try
 * block, so a failure in any configuration delegate, file load or hosted service start is reported
 * in a message box and the application shuts down with exit code 1.
 */
using System.Net.Http.Headers;
using System.IO;
using Calritix.Backup.Application;
using Calritix.Backup.Application.Files;
using System.Windows;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Infrastructure;
using Calritix.Backup.Platform.Ui.Activation;
using Calritix.Backup.Platform.Ui.Authentication;
using Calritix.Backup.Platform.Ui.Backups;
using Calritix.Backup.Platform.Ui.AuthenticationLogs;
using Calritix.Backup.Platform.Ui.Blacklist;
using Calritix.Backup.Platform.Ui.BugReports;
using Calritix.Backup.Platform.Ui.Categories;
using Calritix.Backup.Platform.Ui.Common;
using Calritix.Backup.Platform.Ui.Countries;
using Calritix.Backup.Platform.Ui.Currencies;
using Calritix.Backup.Platform.Ui.Dashboard;
using Calritix.Backup.Platform.Ui.EmailTransporters;
using Calritix.Backup.Platform.Ui.Locations;
using Calritix.Backup.Platform.Ui.MaintenancePlans;
using Calritix.Backup.Platform.Ui.Monitoring;
using Calritix.Backup.Platform.Ui.Navigation;
using Calritix.Backup.Platform.Ui.Notifications;
using Calritix.Backup.Platform.Ui.PaymentGateway;
using Calritix.Backup.Platform.Ui.PlatformUsers;
using Calritix.Backup.Platform.Ui.Products;
using Calritix.Backup.Platform.Ui.Provisioning;
using Calritix.Backup.Platform.Ui.Regions;
using Calritix.Backup.Platform.Ui.Servers;
using Calritix.Backup.Platform.Ui.StorageMigrations;
using Calritix.Backup.Platform.Ui.StorageServers;
using Calritix.Backup.Platform.Ui.Subscriptions;
using Calritix.Backup.Platform.Ui.SupportTickets;
using Calritix.Backup.Platform.Ui.TenantMachines;
using Calritix.Backup.Platform.Ui.Tenants;
using Calritix.Backup.Platform.Ui.TenantUsers;
using Calritix.Backup.Platform.Ui.Update;
using Calritix.Backup.Platform.Ui.Security;
using Calritix.Backup.Platform.Ui.Support;
using Calritix.Backup.Platform.Ui.Users;
using Calritix.Platform.Common.Controls;
using Calritix.Platform.Common.Navigation;
using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text.Json;
using Calritix.Backup.Shared.Backups;
using Calritix.Backup.Shared.Platform;
using Calritix.Backup.Shared.Security;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Web.WebView2.Core;
using Syncfusion.Licensing;
using Syncfusion.SfSkinManager;
using System.Net.Http;
using Calritix.Platform.Validation;
using Calritix.Backup.Platform.Ui.VersionUpdates;
using Microsoft.Extensions.Logging.EventLog;
using Velopack;


namespace Calritix.Backup.Platform.Ui;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App
{
    /// <summary>
    /// Startup handler declared async void so it can await the host start. Every awaited call sits
    /// inside the try block, so startup failures are caught below rather than escaping to the
    /// dispatcher. The host field is the only state this method leaves behind for the rest of the
    /// class.
    /// </summary>
    protected async void OnStartup(object sender, StartupEventArgs e)
    {
        // Clears the host field before building, so it stays null if Build throws. Code that reads
        // the field later must allow for that case.
        host = null;

        // The default builder already adds its own configuration sources and logging providers.
        // The delegates below run later, during Build, and add to or replace those defaults. For
        // configuration, a source added later overrides earlier sources for the same key.
        var hostBuilder = Host.CreateDefaultBuilder()
            .ConfigureAppConfiguration((context, config) =>
            {
                // Reads the shared directory from the context's configuration. That means the
                // value must come from a source that exists before this delegate runs; it cannot
                // come from the JSON files added further down in the same delegate.
                var sharedConfigPath = context.Configuration["CalritixLicensePath"];

                // A missing, empty or whitespace-only path skips the shared file entirely. No
                // error is raised in that case.
                if (!string.IsNullOrWhiteSpace(sharedConfigPath))
                {
                    // Trims surrounding whitespace before combining, so a value such as "  D:\cfg
                    // " resolves to "D:\cfg\appsettings-platform-ui.json". The file name is fixed;
                    // only the directory comes from configuration.
                    var sharedPath = Path.Combine(
                        sharedConfigPath.Trim(),
                        "appsettings-platform-ui.json");

                    // The existence check makes an absent shared file a silent no-op. Once the
                    // file is found, optional:false means a file that cannot be read or parsed
                    // when Build loads configuration raises an exception, which the try block
                    // below reports.
                    if (File.Exists(sharedPath))
                    {
                        // reloadOnChange is false, so edits made to this file after startup are
                        // not seen until the application restarts. This source is added before the
                        // application's own file, so any key defined in both is taken from the
                        // application file.
                        config.AddJsonFile(sharedPath,
                            optional: false,
                            reloadOnChange: false);
                    }
               }

                // Looks for the Config folder next to the application binaries rather than in the
                // current working directory, so the location does not depend on how the process
                // was launched.
                var appConfigDir = Path.Combine(
                    AppContext.BaseDirectory,
                    "Config");

                // Picks the file by hosting environment. When no environment name is set, the host
                // treats the environment as Production, so the Dev file is only used when the
                // environment is explicitly named something other than Production.
                var appPath = Path.Combine(
                    appConfigDir,
                    context.HostingEnvironment.IsProduction()
                        ? "appsettings-platform-ui.json"
                        : "appsettings-platform-ui.Dev.json");

                // Same pattern as the shared file: a missing file is skipped, but a present,
                // malformed file fails the build. Because this source is added last here, its
                // values win over the shared file and over the builder's default sources.
                if (File.Exists(appPath))
                {
                    config.AddJsonFile(appPath,
                        optional: false,
                        reloadOnChange: false);
                }
            })
            .ConfigureLogging(logging =>
            {
                // Removes every provider the default builder registered, so only the providers
                // added below are active. Console logging is then added back explicitly.
                logging.ClearProviders();
                logging.AddConsole();

                // Guards the event log calls, which only work on Windows, so the same
                // configuration code can run on other platforms with console logging alone.
                if (OperatingSystem.IsWindows())
                {
                    // Applies a filter to the event log provider only, so Trace and Debug entries
                    // never reach the event log even when the console receives them. The Func
                    // overload used here applies to every category.
                    logging.AddFilter<EventLogLoggerProvider>(
                        level => level >= LogLevel.Information);

                    // Entries are written under a fixed source name inside a dedicated log, rather
                    // than under the default application log and source.
                    logging.AddEventLog(options =>
                    {
                        options.SourceName = "CalritixPlatformUI";
                        options.LogName = "Calritix";
                    });
                }
            })
            .ConfigureServices((context, services) =>
            {
                // Binds the two options types to their configuration sections. If a section is
                // absent, the bound options keep their default property values; no exception is
                // raised at registration time.
                services.Configure<ApiOptions>(
                    context.Configuration.GetSection("ApiOptions"));
                services.Configure<Calritix.Backup.Shared.Platform.PlatformApiOptions>(
                    context.Configuration.GetSection("PlatformApiOptions"));
                // The store is created through its parameterless constructor; the service provider
                // passed to the factory is ignored. One instance is shared for the lifetime of the
                // host.
                services.AddSingleton<Calritix.Backup.Application.Platform.IPlatformApiOptionsStore>(
                    serviceProvider => new Calritix.Backup.Infrastructure.Platform.PlatformApiOptionsStore());
                // Type-based singleton registrations. The container constructs the implementation
                // on first resolve, supplying its constructor arguments from other registrations,
                // and reuses that instance afterwards.
                services.AddSingleton(
                    typeof(IReportExporter),
                    typeof(UiReportExporter));
                services.AddSingleton(
                    typeof(Calritix.Backup.Platform.Ui.Security.IPlatformLicenseStatusService),
                    typeof(Calritix.Backup.Platform.Ui.Security.PlatformLicenseStatusService));

                // Each dialog is exposed as a singleton Func that returns a new instance on every
                // call. A consumer therefore gets a fresh dialog each time it invokes the factory,
                // while the factory delegate itself is shared. Dialogs are created with new rather
                // than through the container, so they receive no injected dependencies.
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Activation.ApproveActivationRequestDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Activation.ApproveActivationRequestDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Activation.ActivationImportPreviewDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Activation.ActivationImportPreviewDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Controls.TextInputDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Controls.TextInputDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Tenants.TenantEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Tenants.TenantEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Tenants.TenantDeactivateDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Tenants.TenantDeactivateDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Tenants.TenantHardDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Tenants.TenantHardDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Tenants.TenantActivationIssueDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Tenants.TenantActivationIssueDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Tenants.ActivationKeyGeneratedDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Tenants.ActivationKeyGeneratedDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.TenantMachines.TenantMachineSuspendDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.TenantMachines.TenantMachineSuspendDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.TenantMachines.TenantMachineDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.TenantMachines.TenantMachineDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAddDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAddDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionRenewDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionRenewDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionCancelDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionCancelDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionActivationKeysGeneratedDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionActivationKeysGeneratedDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageMigrations.StorageMigrationScheduleDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageMigrations.StorageMigrationScheduleDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageMigrations.StorageMigrationCancelDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageMigrations.StorageMigrationCancelDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.MaintenancePlans.PlatformMaintenancePlanEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.MaintenancePlans.PlatformMaintenancePlanEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.MaintenancePlans.PlatformMaintenancePlanCancelDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.MaintenancePlans.PlatformMaintenancePlanCancelDialog());
                // The generic confirmation dialog is registered the same way as the
                // feature-specific ones, so any consumer that asks for its factory gets a separate
                // new instance per call.
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Common.ConfirmActionDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Common.ConfirmActionDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Notifications.NotificationHistoryDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Notifications.NotificationHistoryDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionPendingDeletionApproveDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionPendingDeletionApproveDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentAddDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentAddDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentDocumentUploadDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentDocumentUploadDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentsDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentsDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementsDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementsDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementPublishDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementPublishDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementViewDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementViewDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionAgreementDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentRejectDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentRejectDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.PaymentMarkPaidDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.PaymentMarkPaidDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionPauseDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Subscriptions.SubscriptionPauseDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.TenantUsers.TenantUserSuspendDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.TenantUsers.TenantUserSuspendDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductStatusDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductStatusDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductVersionsDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductVersionsDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductPricesDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductPricesDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductPriceAddDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductPriceAddDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductPriceEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductPriceEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductPriceDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductPriceDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductSaveConfirmationDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductSaveConfirmationDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductVersionPublishDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductVersionPublishDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductVersionEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductVersionEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Products.ProductVersionDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Products.ProductVersionDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerStatusDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerStatusDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerMaintenanceDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerMaintenanceDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityIncreaseDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityIncreaseDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityHistoryDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityHistoryDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerCapacityDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.StorageServers.StorageServerAssignedTenantsDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.StorageServers.StorageServerAssignedTenantsDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Regions.RegionEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Regions.RegionEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Regions.RegionDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Regions.RegionDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Blacklist.BlacklistAddDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Blacklist.BlacklistAddDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Blacklist.BlacklistDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Blacklist.BlacklistDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Blacklist.BlacklistActivityDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Blacklist.BlacklistActivityDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.PaymentGateway.PaymentMethodEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.PaymentGateway.PaymentMethodEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.PaymentGateway.PaymentGatewayProviderEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.PaymentGateway.PaymentGatewayProviderEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.PaymentGateway.PaymentGatewayProviderDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.PaymentGateway.PaymentGatewayProviderDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Currencies.CurrencyEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Currencies.CurrencyEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Currencies.CurrencyDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Currencies.CurrencyDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Currencies.CurrencyExchangeRateEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Currencies.CurrencyExchangeRateEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Currencies.CurrencyExchangeRateAmountEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Currencies.CurrencyExchangeRateAmountEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Currencies.CurrencyExchangeRateDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Currencies.CurrencyExchangeRateDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.PlatformUsers.PlatformUserEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.PlatformUsers.PlatformUserEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.PlatformUsers.PlatformUserDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.PlatformUsers.PlatformUserDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Categories.ProductCategoryEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Categories.ProductCategoryEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Categories.ProductCategoryStatusDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Categories.ProductCategoryStatusDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Categories.ProductCategoryDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Categories.ProductCategoryDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.CountryEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.CountryEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.CountryDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.CountryDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.ProvinceEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.ProvinceEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.ProvinceDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.ProvinceDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.DistrictEditDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.DistrictEditDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.DistrictDeleteDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.DistrictDeleteDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.DistrictsDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.DistrictsDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Countries.ProvincesDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Countries.ProvincesDialog());
                // Registrations continue in the same pattern for authentication and provisioning.
                // Any consumer that takes a Func for a dialog type not registered in this list
                // cannot be constructed by the container, so a new dialog needs its own line here.
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Authentication.BootstrapAdminDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Authentication.BootstrapAdminDialog());
                services.AddSingleton<Func<Calritix.Backup.Platform.Ui.Provisioning.WhatsAppPairingDialog>>(serviceProvider => () =>
                    new Calritix.Backup.Platform.Ui.Provisioning.WhatsAppPairingDialog());
                // Passes no extra registration callback into the infrastructure setup. A caller
                // that needs additional registrations would have to supply a non-null delegate
                // here.
                Action<IServiceCollection>? configureServices = null;
                // Infrastructure registrations are added after everything above. If it registers
                // any of the same service types with Add, the infrastructure registration is the
                // one returned when a single service is resolved; if it uses TryAdd, the
                // registrations above are kept.
                Infrastructure.DependencyInjection.ConfigureInfrastructureServices(
                    services,
                    context,
                    configureServices);
            });

        // Build runs every configuration, logging and service delegate above and loads the JSON
        // files. StartAsync then starts the hosted services. Failures from either step land in the
        // catch below.
        try
        {
            host = hostBuilder.Build();

            // ConfigureAwait(false) lets the continuation run off the UI thread. That is why the
            // failure path below marshals back to the dispatcher before touching any UI. On
            // success nothing further happens here, and the host keeps running.
            await host.StartAsync().ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // Builds the full message text before switching threads, so only the UI work itself
            // runs inside the dispatcher call.
            var message = BuildStartupErrorMessage(exception);
            // Invoke blocks until the delegate finishes. Because MessageBox.Show is modal, the
            // shutdown call runs only after the user closes the error box.
            Dispatcher.Invoke(() =>
            {
                MessageBox.Show(message, "Startup error", MessageBoxButton.OK, MessageBoxImage.Error);
                // Exit code 1 marks the process as failed at startup, distinguishing it from a
                // normal exit with code 0.
                Shutdown(1);
            });
        }
    }

    /// <summary>
    /// Flattens the exception and its chain of inner exceptions into one readable block of text.
    /// For example, an outer InvalidOperationException with message "A" wrapping a
    /// FileNotFoundException with message "B" produces "[InvalidOperationException] A", a blank
    /// line, "[FileNotFoundException] B", another blank line, and then the outer stack trace.
    /// </summary>
    private static string BuildStartupErrorMessage(Exception exception)
    {
        var messages = new List<string>();
        var current = exception;

        // Follows InnerException until it is null. For an AggregateException this yields only its
        // first inner exception, so any further inner exceptions are not included in the text.
        while (current != null)
        {
            // Uses the short type name without its namespace, in brackets, so each level of the
            // chain is easy to scan in a message box.
            messages.Add($"[{current.GetType().Name}] {current.Message}");
            current = current.InnerException;
        }

        // Levels are separated by blank lines. Only the outermost exception's stack trace is
        // appended; inner stack traces are dropped. A null stack trace is concatenated as an empty
        // string, so the method still returns text in that case.
        return string.Join(Environment.NewLine + Environment.NewLine, messages)
            + Environment.NewLine
            + Environment.NewLine
            + exception.StackTrace;
    }
}

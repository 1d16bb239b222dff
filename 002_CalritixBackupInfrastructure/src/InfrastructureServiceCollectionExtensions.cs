/*
 * Wires the backup infrastructure into a Microsoft dependency-injection container. One extension
 * method registers every implementation with its lifetime. A second registers a typed HTTP client
 * whose requests pass through the platform bearer-token and connectivity handlers. Most stores
 * that keep state are singletons, so every consumer shares one instance, while the coordinators
 * and services that act on them are mostly transient. Several storage and database providers share
 * one interface and are consumed as a collection. AddPlatformAuthorizedHttpClient relies on
 * handlers registered by AddCalritixBackupInfrastructure, so both must be called on the same
 * collection before the provider is built.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Explorer;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Application.Restore;
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Application.Security;
using Calritix.Backup.Application.Sms;
using Calritix.Backup.Application.WhatsApp;
using Calritix.Backup.Infrastructure.Activation;
using Calritix.Backup.Infrastructure.Backup;
using Calritix.Backup.Infrastructure.Configuration;
using Calritix.Backup.Infrastructure.Databases;
using Calritix.Backup.Infrastructure.History;
using Calritix.Backup.Infrastructure.Platform;
using Calritix.Backup.Infrastructure.Provisioning;
using Calritix.Backup.Infrastructure.ServiceControl;
using Calritix.Backup.Infrastructure.Scheduling;
using Calritix.Backup.Infrastructure.Security;
using Calritix.Backup.Infrastructure.Storage;
using Calritix.Backup.Infrastructure.Recovery;
using Calritix.Backup.Infrastructure.Sms;
using Calritix.Backup.Infrastructure.WhatsApp;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.ActivationClient;
using Calritix.Platform.Common.Email;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Calritix.Backup.Infrastructure;

public static class InfrastructureServiceCollectionExtensions
{
    /// <summary>
    /// Registers the whole infrastructure layer and returns the same collection, so calls can be
    /// chained. Calling it twice adds every registration again: a single-service lookup then gets
    /// the last one, and each collection lookup sees duplicate providers.
    /// </summary>
    public static IServiceCollection AddCalritixBackupInfrastructure(this IServiceCollection services)
    {
        // A null collection fails here, before any registration has been added.
        ArgumentNullException.ThrowIfNull(services);

        services.AddTransient<IBackupOrchestrator, BackupOrchestrator>();
        services.AddSingleton<IBackupObjectKeyFormatter, BackupObjectKeyFormatter>();
        services.AddTransient<IFileSystemBackupArtifactBuilder, FileSystemBackupArtifactBuilder>();
        services.AddTransient<ILocalArtifactFileStore, LocalArtifactFileStore>();
        services.AddTransient<IBackupRunCoordinator, BackupRunCoordinator>();
        // Each AddOptions call in this method only makes the options type resolvable; this method
        // never binds or configures any of them.
        services.AddOptions<FileResumableRunStateStoreOptions>();
        // Run state and the cancellation registry are singletons, so a run started through one
        // transient coordinator can be seen and cancelled through another instance.
        services.AddSingleton<IResumableRunStateStore, FileResumableRunStateStore>();
        services.AddSingleton<IBackupRunCancellationRegistry, BackupRunCancellationRegistry>();
        services.AddSingleton<IBackupJobConcurrencyGuard, BackupJobConcurrencyGuard>();
        services.AddOptions<FileBackupRetentionHoldStoreOptions>();
        services.AddSingleton<IBackupRetentionHoldStore, FileBackupRetentionHoldStore>();
        services.AddTransient<IBackupRetentionHoldPurger, BackupRetentionHoldPurger>();
        services.AddTransient<IBackupRetentionEnforcer, BackupRetentionEnforcer>();
        services.AddOptions<FileRansomwareManifestStoreOptions>();
        services.AddSingleton<IRansomwareManifestStore, FileRansomwareManifestStore>();
        services.AddTransient<IRansomwareScanner, RansomwareScanner>();
        services.AddTransient<IDownloadedFileRansomwareScanner, DownloadedFileRansomwareScanner>();
        services.AddTransient<IBackupServiceCommandHandler, BackupServiceCommandHandler>();
        services.AddOptions<FileDefenderExclusionStateStoreOptions>();
        services.AddSingleton<IDefenderExclusionStateStore, FileDefenderExclusionStateStore>();
        services.AddTransient<IWindowsDefenderExclusionCoordinator, WindowsDefenderExclusionCoordinator>();
        services.AddTransient<IBackupExplorerService, BackupExplorerService>();
        services.AddSingleton<IBackupRestorePlanner, BackupRestorePlanner>();
        // The email, SMS and WhatsApp notification services are registered under their concrete
        // types only, so nothing resolves them through IBackupNotificationService; within this
        // method, only the composite is bound to that interface.
        services.AddTransient<
            Calritix.Backup.Application.Notifications.EmailBackupNotificationService>();
        services.AddTransient<
            Calritix.Backup.Application.Notifications.SmsBackupNotificationService>();
        services.AddTransient<
            Calritix.Backup.Application.Notifications.WhatsAppBackupNotificationService>();
        services.AddTransient<
            Calritix.Backup.Application.Notifications.IBackupNotificationService,
            Calritix.Backup.Application.Notifications.CompositeBackupNotificationService>();
        services.AddTransient<
            Calritix.Backup.Application.Notifications.ICrashNotificationService,
            Calritix.Backup.Application.Notifications.CrashNotificationService>();
        // As typed clients, the SMS and WhatsApp senders get their HttpClient from the client
        // factory and are resolved as transient; no extra message handlers are added to them.
        services.AddHttpClient<
            Calritix.Backup.Application.Sms.ISmsSender,
            VatanSmsClient>();
        services.AddHttpClient<
            Calritix.Backup.Application.WhatsApp.IWhatsAppSender,
            VatanWhatsAppClient>();
        services.AddOptions<ProtectedBackupConfigurationStoreOptions>();
        services.AddSingleton<IBackupConfigurationStore, ProtectedBackupConfigurationStore>();
        services.AddSingleton<IBackupConfigurationCloudSync, PlatformStorageBackupConfigurationCloudSync>();
        services.AddTransient<IBackupConfigurationQueryService, BackupConfigurationQueryService>();
        services.AddTransient<IBackupConfigurationCommandService, BackupConfigurationCommandService>();
        services.AddTransient<IPlatformStorageTargetReconciler, PlatformStorageTargetReconciler>();
        services.AddOptions<JsonLinesBackupRunHistoryStoreOptions>();
        services.AddSingleton<IBackupRunHistoryCloudSync, PlatformStorageBackupRunHistoryCloudSync>();
        services.AddSingleton<IBackupRunHistoryStore, JsonLinesBackupRunHistoryStore>();
        services.AddOptions<FileBackupServiceStatusStoreOptions>();
        services.AddSingleton<IBackupServiceStatusStore, FileBackupServiceStatusStore>();
        // The concrete store is registered once, and the next two registrations forward to it, so
        // IPlatformApiOptionsStore and IOptions<PlatformApiOptions> resolve to that same instance.
        // Registering the interfaces against the class directly would create separate singletons,
        // and options written through the store would not reach IOptions readers.
        services.AddSingleton<InMemoryPlatformApiOptionsStore>();
        services.AddSingleton<IPlatformApiOptionsStore>(
            static provider => provider.GetRequiredService<InMemoryPlatformApiOptionsStore>());
        services.AddSingleton<Microsoft.Extensions.Options.IOptions<Calritix.Backup.Shared.Platform.PlatformApiOptions>>(
            static provider => provider.GetRequiredService<InMemoryPlatformApiOptionsStore>());
        services.AddSingleton<IPlatformSessionStore, InMemoryPlatformSessionStore>();
        // Both handlers must be registered in the container, because AddHttpMessageHandler
        // resolves them from it each time a client pipeline is built. Being transient, each
        // pipeline gets its own instances.
        services.AddTransient<PlatformBearerTokenHandler>();
        services.AddTransient<PlatformApiConnectivityHandler>();
        // The auth, health and bootstrap clients get only the connectivity handler and no
        // bearer-token handler, so requests from these clients carry no token added by that
        // handler.
        services.AddHttpClient<IPlatformAuthClient, PlatformAuthClient>()
            .AddHttpMessageHandler<PlatformApiConnectivityHandler>();
        services.AddHttpClient<IPlatformHealthClient, PlatformHealthClient>()
            .AddHttpMessageHandler<PlatformApiConnectivityHandler>();
        services.AddHttpClient<IPlatformBootstrapClient, PlatformBootstrapClient>()
            .AddHttpMessageHandler<PlatformApiConnectivityHandler>();
        services.AddOptions<PlatformIdentityOptions>();
        services.AddSingleton<IPlatformSignInService, ConfiguredPlatformSignInService>();
        services.AddSingleton<IDatabaseProviderCapabilityRegistry, DefaultDatabaseProviderCapabilityRegistry>();
        // Six providers share this interface. Resolving IEnumerable<IDatabaseProvider> yields all
        // six in this order (SQL Server first, Db2 last), while resolving a single
        // IDatabaseProvider yields only the last, Db2.
        services.AddSingleton<IDatabaseProvider, SqlServerDatabaseProvider>();
        services.AddSingleton<IDatabaseProvider, PostgreSqlDatabaseProvider>();
        services.AddSingleton<IDatabaseProvider, MySqlDatabaseProvider>();
        services.AddSingleton<IDatabaseProvider, FirebirdDatabaseProvider>();
        services.AddSingleton<IDatabaseProvider, OracleDatabaseProvider>();
        services.AddSingleton<IDatabaseProvider, Db2DatabaseProvider>();
        services.AddSingleton<IDatabaseProviderResolver, DatabaseProviderResolver>();
        services.AddSingleton<IDatabaseCoverageChecker, DatabaseCoverageChecker>();
        services.AddOptions<FileDatabaseCoverageWarningStoreOptions>();
        services.AddSingleton<IDatabaseCoverageWarningStore, FileDatabaseCoverageWarningStore>();
        services.AddSingleton<IProvisioningSettingsReader, ProvisioningSettingsReader>();
        services.AddTransient<IEmailSender, MailKitEmailSender>();
        // Storage providers follow the same pattern: every IStorageProvider registration adds to
        // one collection, in order, from the local file system through both OneDrive kinds.
        services.AddSingleton<IStorageProviderCapabilityRegistry, DefaultStorageProviderCapabilityRegistry>();
        services.AddSingleton<IStorageProvider, LocalFileSystemStorageProvider>();
        services.AddSingleton<IStorageProvider, NetworkShareStorageProvider>();
        services.AddOptions<FileResumableUploadStateStoreOptions>();
        // The single resumable-upload state store is shared by every S3-compatible and OneDrive
        // provider built below, so their upload progress lives in one store.
        services.AddSingleton<IResumableUploadState, FileResumableUploadStateStore>();
        // The S3-compatible backends are one class built ten times through factory lambdas, each
        // with its own StorageProviderKind. The container never runs the constructor itself, so
        // these two dependencies are passed in by hand. Each lambda produces a separate singleton.
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.AwsS3,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.Wasabi,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.CloudflareR2,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.DigitalOceanSpaces,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.GenericS3Compatible,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.IbmCloudObjectStorage,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.BackblazeB2,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.CalritixMinio,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.OracleCloudObjectStorage,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new S3CompatibleStorageProvider(
            StorageProviderKind.GoogleCloudStorage,
            sp.GetRequiredService<IProvisioningSettingsReader>(),
            sp.GetRequiredService<IResumableUploadState>()));
        // Azure Blob and Google Drive are registered by type, so the container chooses and fills
        // their constructors.
        services.AddSingleton<IStorageProvider, AzureBlobStorageProvider>();
        services.AddSingleton<IStorageProvider, GoogleDriveStorageProvider>();
        // OneDrive for Business and OneDrive Personal share one provider type, told apart only by
        // the kind passed in.
        services.AddSingleton<IStorageProvider>(sp => new OneDriveStorageProvider(
            StorageProviderKind.OneDriveBusiness,
            sp.GetRequiredService<IResumableUploadState>()));
        services.AddSingleton<IStorageProvider>(sp => new OneDriveStorageProvider(
            StorageProviderKind.OneDrivePersonal,
            sp.GetRequiredService<IResumableUploadState>()));
        // The resolver is registered after all providers, but container registration order matters
        // only among registrations of the same service type, not between different types.
        services.AddSingleton<IStorageProviderResolver, StorageProviderResolver>();
        // Transient, so each resolution of the job creates a new instance, and no state is carried
        // from one fired job to the next.
        services.AddTransient<QuartzBackupJob>();
        // The Quartz scheduler factory; its default job factory builds each fired job from this
        // container.
        services.AddQuartz();
        // The cron validator and the scheduler are singletons registered next to AddQuartz, which
        // supplies the scheduler factory they run against.
        services.AddSingleton<ICronExpressionValidator, QuartzCronExpressionValidator>();
        services.AddSingleton<IBackupJobScheduler, QuartzBackupJobScheduler>();
        // The activation, maintenance, migration, subscription and usage stores below each pair an
        // options type with a singleton file store, so each kind of state has one shared instance.
        services.AddOptions<FileServiceActivationInfoStoreOptions>();
        services.AddSingleton<IServiceActivationInfoStore, FileServiceActivationInfoStore>();
        services.AddOptions<FileMaintenanceModeStateStoreOptions>();
        services.AddSingleton<IMaintenanceModeStateStore, FileMaintenanceModeStateStore>();
        services.AddOptions<FileStorageMigrationStateStoreOptions>();
        services.AddSingleton<IStorageMigrationStateStore, FileStorageMigrationStateStore>();
        services.AddOptions<FilePlatformMaintenanceStateStoreOptions>();
        services.AddSingleton<IPlatformMaintenanceStateStore, FilePlatformMaintenanceStateStore>();
        services.AddOptions<FileSubscriptionAccessStateStoreOptions>();
        services.AddSingleton<ISubscriptionAccessStateStore, FileSubscriptionAccessStateStore>();
        services.AddOptions<FileStorageUsageStateStoreOptions>();
        services.AddSingleton<IStorageUsageStateStore, FileStorageUsageStateStore>();
        services.AddOptions<FileBackupManifestStoreOptions>();
        services.AddSingleton<IFileBackupManifestStore, FileBackupManifestStore>();
        // The gate is a singleton while the recovery service is transient, so any state the gate
        // holds is shared by every recovery service instance.
        services.AddSingleton<ICloudRecoveryGate, CloudRecoveryGate>();
        services.AddTransient<ICloudRecoveryService, CloudRecoveryService>();

        // The collection passed in is returned unchanged, so further registrations can be chained
        // onto it.
        return services;
    }

    /// <summary>
    /// Registers TImplementation as a typed client for TClient whose requests carry the platform
    /// bearer token. The constraints require a reference-type client and an implementation
    /// assignable to it. The builder is returned so callers can add further configuration.
    /// </summary>
    public static IHttpClientBuilder AddPlatformAuthorizedHttpClient<TClient, TImplementation>(
        this IServiceCollection services)
        where TClient : class
        where TImplementation : class, TClient
    {
        ArgumentNullException.ThrowIfNull(services);

        // Handlers run in the order they are added: the bearer-token handler first sees each
        // outgoing request, then the connectivity handler, then the primary handler. Both handlers
        // are registered by AddCalritixBackupInfrastructure. If they are missing, building this
        // client's pipeline fails when the client is first resolved, not here.
        return services.AddHttpClient<TClient, TImplementation>()
            .AddHttpMessageHandler<PlatformBearerTokenHandler>()
            .AddHttpMessageHandler<PlatformApiConnectivityHandler>();
    }
}

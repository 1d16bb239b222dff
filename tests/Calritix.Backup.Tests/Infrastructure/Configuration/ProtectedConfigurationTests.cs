/*
 * Tests the encrypted configuration store end to end: the command service saves sources, a target
 * and a job through the store, a separate store instance reads them back, and notifications are
 * recorded in save order. A second test covers the cloud snapshot kept for a tenant-partitioned,
 * platform-managed target, using an in-memory object store that can be made to fail uploads and a
 * provisioning file written into the temp folder. The snapshot's object key, its survival of a
 * failed upload and which sealing key opens it are all checked.
 */
using System.Security.Cryptography;
using System.Text;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Infrastructure.Configuration;
using Calritix.Backup.Infrastructure.Provisioning;
using Calritix.Backup.Infrastructure.Recovery;
using Calritix.Backup.Platform.Ui.Provisioning;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;
using Calritix.Platform.Common.Activation;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Configuration;

public sealed class ProtectedConfigurationTests
{
    [Fact]
    public async Task Configuration_saved_by_the_commands_is_encrypted_at_rest_and_read_back_whole()
    {
        using var folder = new TempFolder();
        // The same options feed the writing store and the reading store, so both use one settings
        // file and one key directory.
        var options = StoreOptions(folder);
        var notifications = new RecordingNotificationService();
        var storage = new InMemoryStorage();
        var store = Store(options, storage, folder);
        var commands = new BackupConfigurationCommandService(store, notifications, NullLogger<BackupConfigurationCommandService>.Instance);

        // An empty id asks for a new source; the returned id is what the job later refers to.
        var fileSourceId = await commands.SaveFileSourceAsync(new SaveFileSourceRequest(
            "", "Muhasebe Belgeleri", true, ["/data/muhasebe"], ["*.tmp"], false, true, true, false));
        // The password is a recognizable plaintext so the at-rest bytes can be searched for it.
        var databaseSourceId = await commands.SaveDatabaseSourceAsync(new SaveDatabaseSourceRequest(
            "", "Muhasebe DB", true, DatabaseProviderKind.MySql, "127.0.0.1", 13306, ["muhasebe"], "calritix", "db-secret", false, false, false, 600));
        var targetId = await commands.SaveStorageTargetAsync(LocalTarget(Path.Combine(folder.Path, "copies")));
        // The job refers to the three ids just returned; the snapshot later reports it as
        // runnable.
        var jobId = await commands.SaveBackupJobAsync(new SaveBackupJobRequest(
            "", "Gece Yedeği", true, BackupScheduleKind.Cron, "0 0 2 * * ?", "UTC", 1, 4, null, 30,
            [databaseSourceId], [fileSourceId], [targetId]));

        // Raw file bytes, read before any decryption, for the plaintext checks below.
        var atRest = await File.ReadAllBytesAsync(options.FilePath);
        // A new store instance over the same options reads the settings file, so the values below
        // come back through what the other instance wrote to disk.
        var query = new BackupConfigurationQueryService(new ProtectedBackupConfigurationStore(
            Options.Create(options), new PlatformStorageBackupConfigurationCloudSync(storage, ProvisioningReader(folder), new CloudRecoveryGate(), NullLogger<PlatformStorageBackupConfigurationCloudSync>.Instance),
            NullLogger<ProtectedBackupConfigurationStore>.Instance));
        var snapshot = await query.GetSnapshotAsync();

        // Neither the database password nor the source names may appear as UTF-8 text in the saved
        // file.
        Assert.DoesNotContain("db-secret", Encoding.UTF8.GetString(atRest));
        Assert.DoesNotContain("Muhasebe", Encoding.UTF8.GetString(atRest));
        var job = await query.GetBackupJobAsync(jobId);
        Assert.Equal(("Gece Yedeği", "0 0 2 * * ?", 4), (job!.Name, job.CronExpression, job.MaxParallelism));
        Assert.Equal([databaseSourceId, fileSourceId, targetId], [.. job.DatabaseSourceIds, .. job.FileSystemSourceIds, .. job.StorageTargetIds]);
        var database = await query.GetDatabaseSourceAsync(databaseSourceId);
        // The password comes back decrypted alongside the provider, port and command timeout.
        Assert.Equal((DatabaseProviderKind.MySql, 13306, "db-secret", 600), (database!.Provider, database.Port, database.Password, database.BackupCommandTimeoutSeconds));
        var files = await query.GetFileSourceAsync(fileSourceId);
        Assert.Equal(["/data/muhasebe"], files!.IncludePaths);
        Assert.Equal(["*.tmp"], files.ExcludePatterns);
        var target = await query.GetStorageTargetAsync(targetId);
        Assert.Equal(Path.Combine(folder.Path, "copies"), target!.LocalDirectoryPath);
        Assert.Equal((1, 1, 1, 1), (snapshot.Jobs.Count, snapshot.DatabaseSources.Count, snapshot.FileSources.Count, snapshot.StorageTargets.Count));
        Assert.True(snapshot.Jobs.Single().CanRun);
        // One Created notice per save, in the order the commands ran.
        Assert.Equal(
            [ConfigurationEntityKind.FileSource, ConfigurationEntityKind.DatabaseSource, ConfigurationEntityKind.StorageTarget, ConfigurationEntityKind.BackupJob],
            notifications.Notices.Select(notice => notice.EntityKind));
        Assert.All(notifications.Notices, notice => Assert.Equal(ConfigurationChangeKind.Created, notice.ChangeKind));
        // Only a platform-managed, tenant-partitioned target gets a cloud snapshot.
        Assert.Empty(storage.Objects);
    }

    [Fact]
    public async Task Platform_target_keeps_a_snapshot_that_a_reinstalled_client_of_the_tenant_restores()
    {
        using var folder = new TempFolder();
        var storage = new InMemoryStorage();
        // A platform-managed target with tenant partitioning is the case that gets a cloud
        // snapshot; its ids form the object key checked below.
        var platformTarget = new StorageTargetOptions
        {
            Name = "Platform Depolama",
            Provider = StorageProviderKind.CalritixMinio,
            IsPlatformManaged = true,
            ObjectKey = new StorageObjectKeyOptions
            {
                UseTenantPartition = true,
                TenantId = "0b7c3f0e-6a53-4c1f-9d25-2f6b8d1e4a90",
                SubscriptionId = "s-1",
                ClientId = "m-1",
            },
        };
        var configuration = new BackupConfiguration { StorageTargets = [platformTarget] };
        configuration.Jobs.Add(new BackupJobOptions { Name = "Gece Yedeği" });

        // The first save uploads the snapshot holding the job named Gece Yedeği.
        await Store(StoreOptions(folder), storage, folder).SaveAsync(configuration);
        var sync = new PlatformStorageBackupConfigurationCloudSync(storage, ProvisioningReader(folder), new CloudRecoveryGate(), NullLogger<PlatformStorageBackupConfigurationCloudSync>.Instance);
        // From here uploads throw, so the second save must still complete while the cloud keeps
        // the first snapshot.
        storage.FailUploads = true;
        await Store(StoreOptions(folder), storage, folder).SaveAsync(
            new BackupConfiguration { StorageTargets = [platformTarget], Jobs = [new BackupJobOptions { Name = "Başka" }] });

        // Only one object exists, and it still holds the first configuration.
        var (objectKey, envelope) = Assert.Single(storage.Objects);
        // The key is built from the tenant, subscription and client ids under a fixed app and
        // config path.
        Assert.Equal("tenants/0b7c3f0e-6a53-4c1f-9d25-2f6b8d1e4a90/subscriptions/s-1/clients/m-1/apps/chrono-backup/_config/backup-settings.enc", objectKey);
        Assert.True(await sync.HasCloudSnapshotAsync(platformTarget));
        Assert.Equal("Gece Yedeği", Assert.Single((await sync.DownloadSnapshotAsync(platformTarget))!.Jobs).Name);
        // What the legacy migrator seals with the same purpose opens here too; another key does not.
        storage.Objects[objectKey] = TenantScopedCloudEnvelope.Encrypt(
            "BackupConfigurationSnapshot.v1", "client-api-key", Guid.Parse(platformTarget.ObjectKey.TenantId), Encoding.UTF8.GetBytes("""{"jobs":[{"name":"Taşınan"}]}"""));
        // A snapshot sealed with the same purpose string and the API key from the provisioning
        // file, over plain JSON, is expected to open.
        Assert.Equal("Taşınan", Assert.Single((await sync.DownloadSnapshotAsync(platformTarget))!.Jobs).Name);
        storage.Objects[objectKey] = TenantScopedCloudEnvelope.Encrypt(
            "BackupConfigurationSnapshot.v1", "another-key", Guid.Parse(platformTarget.ObjectKey.TenantId), envelope);
        // Sealed with another key, the snapshot is expected to yield null rather than throw.
        Assert.Null(await sync.DownloadSnapshotAsync(platformTarget));
    }

    /// <summary>
    /// Paths sit under the temp folder so each test starts with no settings file and no keys.
    /// </summary>
    private static ProtectedBackupConfigurationStoreOptions StoreOptions(TempFolder folder) => new()
    {
        FilePath = Path.Combine(folder.Path, "service", "backup-settings.enc"),
        KeyDirectory = Path.Combine(folder.Path, "keys"),
    };

    /// <summary>
    /// Each call builds a fresh store and cloud sync over the shared in-memory storage and
    /// provisioning file.
    /// </summary>
    private static ProtectedBackupConfigurationStore Store(ProtectedBackupConfigurationStoreOptions options, InMemoryStorage storage, TempFolder folder)
        => new(
            Options.Create(options),
            new PlatformStorageBackupConfigurationCloudSync(storage, ProvisioningReader(folder), new CloudRecoveryGate(), NullLogger<PlatformStorageBackupConfigurationCloudSync>.Instance),
            NullLogger<ProtectedBackupConfigurationStore>.Instance);

    private static ProvisioningSettingsReader ProvisioningReader(TempFolder folder)
    {
        var filePath = Path.Combine(folder.Path, ProvisioningFileFormat.FileName);
        // The master key is the Base64 SHA-256 of the folder path, so every call in one test
        // derives the same key and can read the file written by the first call.
        var masterKey = Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(folder.Path)));
        // Written once per folder; later calls reuse the existing file.
        if (!File.Exists(filePath))
        {
            File.WriteAllText(filePath, ProvisioningEncrypterService.CreateEncFileContent(
                new ProvisioningFileSettings { General = new ProvisioningGeneralSettings { PlatformApiKey = "client-api-key" } }, masterKey));
        }

        return new ProvisioningSettingsReader(Options.Create(new ProvisioningSettingsReaderOptions { FilePath = filePath, MasterKey = masterKey }));
    }

    /// <summary>
    /// Positional request for a local file system target; besides the name, enabled flag, provider
    /// and directory, the arguments are mostly empty strings, false or null, with immutability
    /// disabled.
    /// </summary>
    private static SaveStorageTargetRequest LocalTarget(string directory) => new(
        "", "Yerel Kopyalar", true, StorageProviderKind.LocalFileSystem, directory, "", "", "", "", "", "", "", "", "", "",
        false, false, 2, StorageImmutabilityMode.Disabled, null, "", "", "", "", "", "", "", "", "", "", "", null);

    /// <summary>
    /// Records configuration-change notices and ignores the other two notifications.
    /// </summary>
    private sealed class RecordingNotificationService : IBackupNotificationService
    {
        public List<ConfigurationChangeNotice> Notices { get; } = [];

        public Task NotifyBackupCompletedAsync(BackupConfiguration configuration, BackupRunResult result, CancellationToken cancellationToken = default)
            => Task.CompletedTask;

        public Task NotifyConfigurationChangedAsync(BackupConfiguration configuration, ConfigurationChangeNotice notice, CancellationToken cancellationToken = default)
        {
            Notices.Add(notice);
            return Task.CompletedTask;
        }

        public Task NotifyDatabaseListChangedAsync(BackupConfiguration configuration, string sourceName, IReadOnlyList<string> newDatabaseNames,
            IReadOnlyList<string> missingDatabaseNames, IReadOnlyList<string> affectedJobNames, CancellationToken cancellationToken = default)
            => Task.CompletedTask;
    }

    /// <summary>One object store answering for every kind, as the platform's S3 target would.</summary>
    private sealed class InMemoryStorage : IStorageProviderResolver, IStorageProvider
    {
        /// <summary>
        /// Object key to stored bytes; the tests read and overwrite entries directly.
        /// </summary>
        public Dictionary<string, byte[]> Objects { get; } = [];

        /// <summary>
        /// When set, uploads throw as an unreachable store would.
        /// </summary>
        public bool FailUploads { get; set; }

        public StorageProviderKind Provider => StorageProviderKind.CalritixMinio;

        /// <summary>
        /// Every provider kind resolves to this one store.
        /// </summary>
        public IStorageProvider Resolve(StorageProviderKind provider) => this;

        public Task TestAsync(StorageTargetOptions target, CancellationToken cancellationToken = default) => Task.CompletedTask;

        public Task<StorageOperationResult> UploadAsync(StorageUploadRequest request, CancellationToken cancellationToken = default)
        {
            if (FailUploads)
            {
                throw new HttpRequestException("depolama kapalı");
            }

            // The source file is read at upload time, so the stored bytes are whatever the caller
            // wrote before uploading.
            Objects[request.ObjectKey] = File.ReadAllBytes(request.SourceFilePath);
            return Task.FromResult(StorageOperationResult.Success(objectKey: request.ObjectKey));
        }

        public Task<StorageOperationResult> DownloadAsync(StorageDownloadRequest request, CancellationToken cancellationToken = default)
        {
            // A missing key is a failed result, not an exception.
            if (!Objects.TryGetValue(request.ObjectKey, out var bytes))
            {
                return Task.FromResult(StorageOperationResult.Failure("yok", request.ObjectKey));
            }

            File.WriteAllBytes(request.DestinationFilePath, bytes);
            return Task.FromResult(StorageOperationResult.Success(objectKey: request.ObjectKey));
        }

        public Task<StorageOperationResult> DeleteAsync(StorageDeleteRequest request, CancellationToken cancellationToken = default)
            => Task.FromResult(Objects.Remove(request.ObjectKey) ? StorageOperationResult.Success() : StorageOperationResult.Failure("yok"));

        /// <summary>
        /// Ordinal prefix match; a null prefix lists every object.
        /// </summary>
        public Task<IReadOnlyCollection<StorageObjectDescriptor>> ListAsync(StorageListRequest request, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyCollection<StorageObjectDescriptor>>(Objects
                .Where(item => item.Key.StartsWith(request.Prefix ?? "", StringComparison.Ordinal))
                .Select(item => new StorageObjectDescriptor(item.Key, item.Value.Length))
                .ToList());
    }
}

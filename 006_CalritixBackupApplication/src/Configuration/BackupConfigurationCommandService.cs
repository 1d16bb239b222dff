/*
 * Applies create, update, delete and enable/disable commands to a backup configuration made of
 * jobs, database sources, file sources and storage targets. Each public method follows the same
 * cycle: load the whole configuration from the store, find the entity by id ignoring case, change
 * or remove it in memory, check its rules, save the whole configuration, then send a change
 * notice. A rule that fails throws InvalidOperationException before SaveAsync is called, so that
 * call writes nothing. Notices are built from snapshots taken before the change and are sent only
 * after the save succeeds. A failed notice is logged and never undoes or fails the save.
 */
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Configuration;

/// <summary>
/// Stateless apart from its three injected collaborators, so each call works on its own freshly
/// loaded configuration and shares nothing with other calls through this class.
/// </summary>
public sealed class BackupConfigurationCommandService : IBackupConfigurationCommandService
{
    /// <summary>
    /// Gives the full configuration on LoadAsync and takes it back whole on SaveAsync; each command
    /// calls both in that order.
    /// </summary>
    private readonly IBackupConfigurationStore configurationStore;
    /// <summary>
    /// Used only through TryNotifyAsync, so delivery errors never reach the caller.
    /// </summary>
    private readonly IBackupNotificationService notificationService;
    private readonly ILogger<BackupConfigurationCommandService> logger;

    /// <summary>
    /// Keeps the injected services as given; no checks are made here.
    /// </summary>
    public BackupConfigurationCommandService(
        IBackupConfigurationStore configurationStore,
        IBackupNotificationService notificationService,
        ILogger<BackupConfigurationCommandService> logger)
    {
        this.configurationStore = configurationStore;
        this.notificationService = notificationService;
        this.logger = logger;
    }

    /// <summary>
    /// Upserts a job: a matching id updates the existing job, and a blank or unknown id creates a
    /// new one. Returns the id that was stored, which is freshly generated when the request id was
    /// blank.
    /// </summary>
    public async Task<string> SaveBackupJobAsync(SaveBackupJobRequest request, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // Matching ignores case, so an id of "ABC" updates a stored job with id "abc" instead of
        // adding a second job.
        var job = configuration.Jobs.FirstOrDefault(item => string.Equals(item.Id, request.Id, StringComparison.OrdinalIgnoreCase));
        var isNew = job is null;
        // The snapshot is taken before any field is overwritten, because the update notice
        // compares the old values with the new ones.
        var before = isNew ? null : ConfigurationChangeNoticeFactory.BackupJobSnapshot.From(job!);
        if (job is null)
        {
            // A non-blank request id that matches nothing is kept as the new job's id; only a
            // blank id gets a generated one.
            job = new BackupJobOptions
            {
                Id = CreateId(request.Id),
            };
            // The new job is added to the in-memory list before validation. If a later check
            // throws, the save is skipped and this call writes nothing.
            configuration.Jobs.Add(job);
        }

        job.Name = RequireValue(request.Name, "Yedekleme işi adı boş olamaz.");
        job.IsEnabled = request.IsEnabled;
        job.ScheduleKind = request.ScheduleKind;
        // Trim is called directly here and on the other request strings below, so these request
        // strings must not be null.
        job.CronExpression = request.CronExpression.Trim();
        // A blank time zone falls back to the machine's local zone id at the time of saving, so
        // the stored value depends on where the service runs.
        job.TimeZoneId = string.IsNullOrWhiteSpace(request.TimeZoneId) ? TimeZoneInfo.Local.Id : request.TimeZoneId.Trim();
        // Out-of-range values are pulled into range instead of being rejected: 0 becomes 1 and 20
        // becomes 16. MaxParallelism is clamped the same way to 1..64.
        job.MaxConcurrentRuns = Math.Clamp(request.MaxConcurrentRuns, 1, 16);
        job.MaxParallelism = Math.Clamp(request.MaxParallelism, 1, 64);
        job.EndDate = request.EndDate;
        job.RetentionDays = request.RetentionDays;
        // Each id list has blanks removed, is trimmed and is de-duplicated ignoring case. For
        // example, [" a", "A", ""] becomes ["a"].
        job.DatabaseSourceIds = NormalizeIds(request.DatabaseSourceIds);
        job.FileSystemSourceIds = NormalizeIds(request.FileSystemSourceIds);
        job.StorageTargetIds = NormalizeIds(request.StorageTargetIds);
        job.RansomwareProtection = request.RansomwareProtection;
        job.FileBackupMode = request.FileBackupMode;
        // Values below 1 become 1.
        job.FullBackupIntervalRuns = Math.Max(1, request.FullBackupIntervalRuns);

        // A job needs at least one database or file source, counted after normalization, so a list
        // that holds only blank ids counts as empty.
        if (job.DatabaseSourceIds.Count + job.FileSystemSourceIds.Count == 0)
        {
            throw new InvalidOperationException("En az bir kaynak seçilmelidir.");
        }

        if (job.StorageTargetIds.Count == 0)
        {
            throw new InvalidOperationException("En az bir hedef seçilmelidir.");
        }

        // A cron expression is required only for the Cron schedule kind; other kinds may keep an
        // empty one.
        if (job.ScheduleKind == BackupScheduleKind.Cron && string.IsNullOrWhiteSpace(job.CronExpression))
        {
            throw new InvalidOperationException("Cron zamanlama için cron ifadesi boş olamaz.");
        }

        if (job.RetentionDays <= 0)
        {
            throw new InvalidOperationException("Saklama süresi (gün) 1 veya daha büyük olmalıdır.");
        }

        // The end date is checked against the current UTC time, so an end date one minute in the
        // past is rejected.
        if (job.EndDate.HasValue && job.EndDate.Value < DateTimeOffset.UtcNow)
        {
            throw new InvalidOperationException("Çalışma bitiş tarihi geçmişte olamaz.");
        }

        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        // The configuration is passed to the update notice as well, while the created notice gets
        // only the job.
        var notice = isNew
            ? ConfigurationChangeNoticeFactory.ForBackupJobCreated(job)
            : ConfigurationChangeNoticeFactory.ForBackupJobUpdated(before!, job, configuration);
        await TryNotifyAsync(configuration, notice, cancellationToken).ConfigureAwait(false);
        return job.Id;
    }

    /// <summary>
    /// Deleting an id that does not exist still saves the configuration unchanged but sends no
    /// notice. No check is made against other entities before removal.
    /// </summary>
    public async Task DeleteBackupJobAsync(string jobId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // The job is looked up before removal so that its name is still available for the notice.
        var job = configuration.Jobs.FirstOrDefault(item => string.Equals(item.Id, jobId, StringComparison.OrdinalIgnoreCase));
        // RemoveAll removes every entry whose id matches ignoring case, not only the first.
        configuration.Jobs.RemoveAll(item => string.Equals(item.Id, jobId, StringComparison.OrdinalIgnoreCase));
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);

        if (job is not null)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForBackupJobDeleted(job.Name), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Upserts a database source with the same lookup, id creation and snapshot rules as
    /// SaveBackupJobAsync. Returns the stored id.
    /// </summary>
    public async Task<string> SaveDatabaseSourceAsync(SaveDatabaseSourceRequest request, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var source = configuration.DatabaseSources.FirstOrDefault(item => string.Equals(item.Id, request.Id, StringComparison.OrdinalIgnoreCase));
        var isNew = source is null;
        var before = isNew ? null : ConfigurationChangeNoticeFactory.DatabaseSourceSnapshot.From(source!);
        if (source is null)
        {
            source = new DatabaseSourceOptions
            {
                Id = CreateId(request.Id),
            };
            configuration.DatabaseSources.Add(source);
        }

        source.Name = RequireValue(request.Name, "Veritabanı kaynak adı boş olamaz.");
        source.IsEnabled = request.IsEnabled;
        source.Provider = request.Provider;
        // Connection settings are written into the existing Connection object of the source
        // instead of replacing it.
        source.Connection.Host = RequireValue(request.Host, "Sunucu alanı boş olamaz.");
        source.Connection.Port = request.Port;
        // Throws when no non-blank database name remains after trimming and removing duplicates.
        source.Connection.DatabaseNames = RequireDatabaseNames(request.DatabaseNames);
        // Blank user name and password are stored as null rather than as empty strings, and the
        // same applies to the shared backup path.
        source.Connection.UserName = NormalizeOptional(request.UserName);
        source.Connection.Password = NormalizeOptional(request.Password);
        source.Connection.UseIntegratedSecurity = request.UseIntegratedSecurity;
        source.Connection.EncryptConnection = request.EncryptConnection;
        source.Connection.TrustServerCertificate = request.TrustServerCertificate;
        source.Connection.SharedBackupPath = NormalizeOptional(request.SharedBackupPath);
        // Timeouts below 30 seconds are raised to 30; for example, 10 becomes 30 and 120 stays
        // 120.
        source.BackupCommandTimeoutSeconds = Math.Max(30, request.BackupCommandTimeoutSeconds);
        source.Compress = request.Compress;
        source.Encrypt = request.Encrypt;

        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        var notice = isNew
            ? ConfigurationChangeNoticeFactory.ForDatabaseSourceCreated(source)
            : ConfigurationChangeNoticeFactory.ForDatabaseSourceUpdated(before!, source);
        await TryNotifyAsync(configuration, notice, cancellationToken).ConfigureAwait(false);
        return source.Id;
    }

    /// <summary>
    /// Refuses to delete a source that any job still lists, comparing ids ignoring case. This keeps
    /// job references from pointing at a removed source.
    /// </summary>
    public async Task DeleteDatabaseSourceAsync(string sourceId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // The usage check runs before lookup, so an unknown id that a job still references is also
        // refused.
        if (configuration.Jobs.Any(job => job.DatabaseSourceIds.Contains(sourceId, StringComparer.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException("Bu veritabanı kaynağı bir yedekleme işi tarafından kullanılıyor.");
        }

        var source = configuration.DatabaseSources.FirstOrDefault(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        configuration.DatabaseSources.RemoveAll(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);

        if (source is not null)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForDatabaseSourceDeleted(source.Name), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Throws when the job is not found. Otherwise it always saves, but it notifies only when the
    /// flag actually changes, so repeating the same value sends nothing.
    /// </summary>
    public async Task SetBackupJobEnabledAsync(string jobId, bool isEnabled, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var job = configuration.Jobs.FirstOrDefault(item => string.Equals(item.Id, jobId, StringComparison.OrdinalIgnoreCase))
                  ?? throw new InvalidOperationException("Backup job was not found.");
        // The old value is kept before assignment so that the notice can report both states.
        var previouslyEnabled = job.IsEnabled;
        job.IsEnabled = isEnabled;
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        if (previouslyEnabled != isEnabled)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForEnabledToggled(ConfigurationEntityKind.BackupJob, job.Name, previouslyEnabled, isEnabled), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same pattern as SetBackupJobEnabledAsync, applied to database sources.
    /// </summary>
    public async Task SetDatabaseSourceEnabledAsync(string sourceId, bool isEnabled, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var source = configuration.DatabaseSources.FirstOrDefault(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase))
                     ?? throw new InvalidOperationException("Database source was not found.");
        var previouslyEnabled = source.IsEnabled;
        source.IsEnabled = isEnabled;
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        if (previouslyEnabled != isEnabled)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForEnabledToggled(ConfigurationEntityKind.DatabaseSource, source.Name, previouslyEnabled, isEnabled), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Upserts a file source with the same lookup, id creation and snapshot rules as the other save
    /// methods. Returns the stored id.
    /// </summary>
    public async Task<string> SaveFileSourceAsync(SaveFileSourceRequest request, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var source = configuration.FileSystemSources.FirstOrDefault(item => string.Equals(item.Id, request.Id, StringComparison.OrdinalIgnoreCase));
        var isNew = source is null;
        var before = isNew ? null : ConfigurationChangeNoticeFactory.FileSourceSnapshot.From(source!);
        if (source is null)
        {
            source = new FileSystemSourceOptions
            {
                Id = CreateId(request.Id),
            };
            configuration.FileSystemSources.Add(source);
        }

        source.Name = RequireValue(request.Name, "Dosya kaynak adı boş olamaz.");
        source.IsEnabled = request.IsEnabled;
        // Any blank include path throws through RequirePath instead of being skipped, unlike the
        // exclude patterns. Duplicates that differ only in case are merged, and the first one is
        // kept.
        source.IncludePaths = request.IncludePaths.Select(RequirePath).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        // Blank exclude patterns are dropped silently; the rest are trimmed and, unlike include
        // paths, not de-duplicated.
        source.ExcludePatterns = request.ExcludePatterns.Where(item => !string.IsNullOrWhiteSpace(item)).Select(item => item.Trim()).ToList();
        source.FollowSymlinks = request.FollowSymlinks;
        source.PreserveEmptyDirectories = request.PreserveEmptyDirectories;
        source.Compress = request.Compress;
        source.Encrypt = request.Encrypt;

        // This check catches an empty include list, because blank entries have already thrown
        // above.
        if (source.IncludePaths.Count == 0)
        {
            throw new InvalidOperationException("En az bir dahil edilecek dosya yolu girilmelidir.");
        }

        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        var notice = isNew
            ? ConfigurationChangeNoticeFactory.ForFileSourceCreated(source)
            : ConfigurationChangeNoticeFactory.ForFileSourceUpdated(before!, source);
        await TryNotifyAsync(configuration, notice, cancellationToken).ConfigureAwait(false);
        return source.Id;
    }

    /// <summary>
    /// Same guarded delete as DeleteDatabaseSourceAsync, checked against each job's file source
    /// ids.
    /// </summary>
    public async Task DeleteFileSourceAsync(string sourceId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        if (configuration.Jobs.Any(job => job.FileSystemSourceIds.Contains(sourceId, StringComparer.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException("Bu dosya kaynağı bir yedekleme işi tarafından kullanılıyor.");
        }

        var source = configuration.FileSystemSources.FirstOrDefault(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        configuration.FileSystemSources.RemoveAll(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);

        if (source is not null)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForFileSourceDeleted(source.Name), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same pattern as SetBackupJobEnabledAsync, applied to file sources.
    /// </summary>
    public async Task SetFileSourceEnabledAsync(string sourceId, bool isEnabled, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var source = configuration.FileSystemSources.FirstOrDefault(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase))
                     ?? throw new InvalidOperationException("File source was not found.");
        var previouslyEnabled = source.IsEnabled;
        source.IsEnabled = isEnabled;
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        if (previouslyEnabled != isEnabled)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForEnabledToggled(ConfigurationEntityKind.FileSource, source.Name, previouslyEnabled, isEnabled), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Upserts a storage target. All provider-specific fields are written whatever provider is
    /// chosen, and only the chosen provider's location fields are checked afterwards. Returns the
    /// stored id.
    /// </summary>
    public async Task<string> SaveStorageTargetAsync(SaveStorageTargetRequest request, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = configuration.StorageTargets.FirstOrDefault(item => string.Equals(item.Id, request.Id, StringComparison.OrdinalIgnoreCase));
        var isNew = target is null;
        var before = isNew ? null : ConfigurationChangeNoticeFactory.StorageTargetSnapshot.From(target!);
        if (target is null)
        {
            target = new StorageTargetOptions
            {
                Id = CreateId(request.Id),
            };
            configuration.StorageTargets.Add(target);
        }

        target.Name = RequireValue(request.Name, "Hedef adı boş olamaz.");
        // This provider kind is accepted only for a target that already has IsPlatformManaged set.
        // A new target made here never has it set by this code, so such a request is refused, as
        // is switching an ordinary target to that kind.
        if (request.Provider == StorageProviderKind.CalritixMinio && !target.IsPlatformManaged)
        {
            throw new InvalidOperationException("Calritix Platform Yedekleme hedef türü elle oluşturulamaz/seçilemez - bu hedef, aktivasyonda çözülen aboneliğin Storage Server bilgilerinden otomatik olarak yönetilir.");
        }

        target.IsEnabled = request.IsEnabled;
        target.Provider = request.Provider;
        // Trim is called directly on these request strings, so they must not be null, even for
        // providers that do not use them.
        target.LocalFileSystem.DirectoryPath = request.LocalDirectoryPath.Trim();
        target.NetworkShare.SharePath = request.NetworkSharePath.Trim();
        target.NetworkShare.UserName = NormalizeOptional(request.NetworkUserName);
        target.NetworkShare.Password = NormalizeOptional(request.NetworkPassword);
        target.NetworkShare.Domain = NormalizeOptional(request.NetworkDomain);
        target.S3Compatible.ServiceUrl = request.ServiceUrl.Trim();
        target.S3Compatible.Region = request.Region.Trim();
        target.S3Compatible.BucketName = request.BucketName.Trim();
        target.S3Compatible.Prefix = request.Prefix.Trim();
        target.S3Compatible.AccessKeyId = request.AccessKeyId.Trim();
        target.S3Compatible.SecretAccessKey = request.SecretAccessKey.Trim();
        target.S3Compatible.UseSsl = request.UseSsl;
        target.S3Compatible.ForcePathStyle = request.ForcePathStyle;
        target.ImmutabilityMode = request.ImmutabilityMode;
        target.RetentionDays = request.ObjectLockRetentionDays;
        // A blank template falls back to the built-in pattern, whose placeholders are filled in
        // elsewhere.
        target.ObjectKey.Template = string.IsNullOrWhiteSpace(request.ObjectKeyTemplate)
            ? "{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}"
            : request.ObjectKeyTemplate.Trim();
        target.ObjectKey.UseTenantPartition = request.ObjectKeyUseTenantPartition;
        // The tenant id is trimmed but kept even when empty, unlike the optional fields that
        // become null.
        target.ObjectKey.TenantId = request.ObjectKeyTenantId.Trim();
        target.ObjectKey.ApplicationSegment = string.IsNullOrWhiteSpace(request.ObjectKeyApplicationSegment)
            ? "chrono-backup"
            : request.ObjectKeyApplicationSegment.Trim();
        // A null Transfer means the target uses the general transfer settings. Otherwise each
        // value is forced into range: for example, a multipart size of 2 becomes 5, a retry count
        // of -1 becomes 0, and a timeout of 10 becomes 30.
        target.Transfer = request.UseGeneralTransferSettings
            ? null
            : new TransferOptions
            {
                MaxParallelism = Math.Clamp(request.MaxParallelism, 1, 64),
                MultipartSizeMegabytes = Math.Max(request.MultipartSizeMegabytes, 5),
                RetryCount = Math.Max(request.RetryCount, 0),
                RetryDelaySeconds = Math.Max(request.RetryDelaySeconds, 0),
                TimeoutSeconds = Math.Max(request.TimeoutSeconds, 30),
                UseChunkedUpload = request.UseChunkedUpload,
            };
        target.AzureBlobStorage.AccountName = request.AzureAccountName.Trim();
        target.AzureBlobStorage.AccountKey = NormalizeOptional(request.AzureAccountKey);
        target.AzureBlobStorage.ContainerName = request.AzureContainerName.Trim();
        target.AzureBlobStorage.BlobPrefix = request.AzureBlobPrefix.Trim();
        target.CloudDrive.RootFolderId = request.CloudRootFolderId.Trim();
        target.CloudDrive.FolderPath = request.CloudFolderPath.Trim();
        target.CloudDrive.AccountLabel = NormalizeOptional(request.CloudAccountLabel);
        target.CloudDrive.ClientId = NormalizeOptional(request.CloudClientId);
        target.CloudDrive.ClientSecret = NormalizeOptional(request.CloudClientSecret);
        target.CloudDrive.TenantId = NormalizeOptional(request.CloudTenantId);
        // The stored refresh token and its expiry are replaced only when the request carries a
        // token, so re-saving a target without reconnecting keeps the existing account link.
        if (request.CloudRefreshToken is not null)
        {
            target.CloudDrive.RefreshToken = request.CloudRefreshToken;
            target.CloudDrive.TokenExpiresAtUtc = request.CloudTokenExpiresAtUtc;
        }

        // Runs after every field has been assigned, because it reads the stored target values, not
        // the request.
        ValidateTargetLocation(target);
        // RetentionDays is nullable, so both a missing value and zero or less are refused whenever
        // immutability is not Disabled. For example, a null or 0 value with immutability on
        // throws.
        if (target.ImmutabilityMode != StorageImmutabilityMode.Disabled
            && (target.RetentionDays is null or <= 0))
        {
            throw new InvalidOperationException("Değişmezlik modu/Yazma koruması seçiliyken saklama süresi (gün) 1 veya daha büyük olmalıdır.");
        }

        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        var notice = isNew
            ? ConfigurationChangeNoticeFactory.ForStorageTargetCreated(target)
            : ConfigurationChangeNoticeFactory.ForStorageTargetUpdated(before!, target);
        await TryNotifyAsync(configuration, notice, cancellationToken).ConfigureAwait(false);
        return target.Id;
    }

    /// <summary>
    /// Platform-managed targets are refused first, then any target still referenced by a job. An
    /// unknown id saves the configuration unchanged without a notice.
    /// </summary>
    public async Task DeleteStorageTargetAsync(string targetId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = configuration.StorageTargets.FirstOrDefault(item => string.Equals(item.Id, targetId, StringComparison.OrdinalIgnoreCase));
        // The lookup happens before the usage check so that a platform-managed target gives its
        // own message even when jobs reference it.
        if (target is not null && target.IsPlatformManaged)
        {
            throw new InvalidOperationException("\"Platform Depolama\" hedefi aktivasyon lisansından otomatik yönetiliyor, silinemez.");
        }

        if (configuration.Jobs.Any(job => job.StorageTargetIds.Contains(targetId, StringComparer.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException("Bu hedef bir yedekleme işi tarafından kullanılıyor.");
        }

        configuration.StorageTargets.RemoveAll(item => string.Equals(item.Id, targetId, StringComparison.OrdinalIgnoreCase));
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);

        if (target is not null)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForStorageTargetDeleted(target.Name), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Same pattern as SetBackupJobEnabledAsync, applied to storage targets. Unlike delete, it does
    /// not check IsPlatformManaged.
    /// </summary>
    public async Task SetStorageTargetEnabledAsync(string targetId, bool isEnabled, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = configuration.StorageTargets.FirstOrDefault(item => string.Equals(item.Id, targetId, StringComparison.OrdinalIgnoreCase))
                     ?? throw new InvalidOperationException("Storage target was not found.");
        var previouslyEnabled = target.IsEnabled;
        target.IsEnabled = isEnabled;
        await configurationStore.SaveAsync(configuration, cancellationToken).ConfigureAwait(false);
        if (previouslyEnabled != isEnabled)
        {
            await TryNotifyAsync(configuration, ConfigurationChangeNoticeFactory.ForEnabledToggled(ConfigurationEntityKind.StorageTarget, target.Name, previouslyEnabled, isEnabled), cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends a notice at most once, after the save. A null notice is skipped. Any exception from
    /// the notification service is caught and logged as a warning, including one raised through the
    /// cancellation token, so the command still completes as saved.
    /// </summary>
    private async Task TryNotifyAsync(BackupConfiguration configuration, ConfigurationChangeNotice? notice, CancellationToken cancellationToken)
    {
        if (notice is null)
        {
            return;
        }

        try
        {
            await notificationService.NotifyConfigurationChangedAsync(configuration, notice, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            // The entity kind, change kind and name go into the structured log fields so that a
            // failed notice can be traced to its entity.
            logger.LogWarning(
                exception,
                "Yapılandırma değişikliği bildirimi gönderilemedi ({EntityKind} {ChangeKind}: {EntityName}).",
                notice.EntityKind,
                notice.ChangeKind,
                notice.EntityName);
        }
    }

    /// <summary>
    /// A blank id becomes a new GUID formatted as 32 hex digits without dashes. Any other id is
    /// returned as given, without trimming.
    /// </summary>
    private static string CreateId(string id)
    {
        return string.IsNullOrWhiteSpace(id) ? Guid.NewGuid().ToString("N") : id;
    }

    /// <summary>
    /// Drops blank names, trims the rest and removes duplicates ignoring case. For example, ["db1",
    /// " DB1 ", ""] becomes ["db1"]. Throws when nothing remains.
    /// </summary>
    private static List<string> RequireDatabaseNames(IReadOnlyList<string> databaseNames)
    {
        var normalized = databaseNames
            .Where(item => !string.IsNullOrWhiteSpace(item))
            .Select(item => item.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (normalized.Count == 0)
        {
            throw new InvalidOperationException("En az bir veritabanı seçilmelidir.");
        }

        return normalized;
    }

    /// <summary>
    /// Returns the trimmed value or throws with the given message. Some callers ignore the return
    /// value and use it only as a check.
    /// </summary>
    private static string RequireValue(string value, string message)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException(message);
        }

        return value.Trim();
    }

    /// <summary>
    /// Same as RequireValue but with a fixed message, so it can be passed to Select as a method
    /// group.
    /// </summary>
    private static string RequirePath(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new InvalidOperationException("Dosya yolu boş olamaz.");
        }

        return value.Trim();
    }

    /// <summary>
    /// Blank or whitespace becomes null; otherwise the value is trimmed.
    /// </summary>
    private static string? NormalizeOptional(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>
    /// Blank ids are removed, the rest trimmed, and duplicates merged ignoring case. The first
    /// spelling is kept.
    /// </summary>
    private static List<string> NormalizeIds(IEnumerable<string> ids)
    {
        return ids.Where(item => !string.IsNullOrWhiteSpace(item)).Select(item => item.Trim()).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    /// <summary>
    /// Checks only the location fields of the selected provider; fields of the other providers may
    /// stay empty.
    /// </summary>
    private static void ValidateTargetLocation(StorageTargetOptions target)
    {
        switch (target.Provider)
        {
            case StorageProviderKind.LocalFileSystem:
                // The trimmed return value is discarded; the call is used only to throw on a blank
                // path.
                RequireValue(target.LocalFileSystem.DirectoryPath, "Yerel klasör yolu boş olamaz.");
                break;
            case StorageProviderKind.NetworkShare:
                RequireValue(target.NetworkShare.SharePath, "Ağ paylaşımı yolu boş olamaz.");
                break;
            case StorageProviderKind.AzureBlobStorage:
                RequireValue(target.AzureBlobStorage.AccountName, "Azure hesap adı boş olamaz.");
                RequireValue(target.AzureBlobStorage.ContainerName, "Azure container adı boş olamaz.");
                break;
            // The three cloud drive providers share one rule: a refresh token must already be
            // stored, either from this request or from an earlier save.
            case StorageProviderKind.GoogleDrive:
            case StorageProviderKind.OneDriveBusiness:
            case StorageProviderKind.OneDrivePersonal:
                if (string.IsNullOrWhiteSpace(target.CloudDrive.RefreshToken))
                {
                    throw new InvalidOperationException("Önce \"Hesapla Bağlan\" ile bir hesap bağlamalısınız.");
                }

                break;
            // Every provider not listed above, including S3-compatible storage and the
            // platform-managed kind, falls here and must have a bucket name.
            default:
                RequireValue(target.S3Compatible.BucketName, "Bucket adı boş olamaz.");
                break;
        }
    }
}

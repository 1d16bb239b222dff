/*
 * Reads the stored backup configuration and turns it into read-only views for screens: one
 * snapshot with summaries of every job, SQL source, file source and storage target, or one detail
 * record looked up by id. Each public method calls the configuration store's LoadAsync itself, and
 * the class keeps no state of its own between calls. Lookups by id compare ids ordinally and
 * ignore case. Job summaries join a job's id lists against the loaded sources and targets to
 * derive a readiness flag. Storage views fall back to the provider's transfer defaults when a
 * target has no transfer settings of its own.
 */
namespace Calritix.Backup.Application.Configuration;

using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;

/// <summary>
/// Configuration snapshotlarını okur ve ekran için sadeleştirilmiş görünüme dönüştürür.
/// </summary>
public sealed class BackupConfigurationQueryService(
    IBackupConfigurationStore configurationStore) : IBackupConfigurationQueryService
{
    /// <summary>
    /// Tüm job/source/storage görünümünü okur.
    /// </summary>
    /// <param name="cancellationToken">İptal belirteci.</param>
    /// <returns>Ekran için hazır configuration özeti.</returns>
    public async Task<BackupConfigurationSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default)
    {
        // Every summary below is built from this single loaded configuration, so the jobs and the
        // sources and targets they count come from the same load.
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);

        // Each job needs the whole configuration, not just its own options, because its summary
        // resolves its source and target ids against the configuration's lists.
        var jobs = configuration.Jobs
            .Select(job => CreateJobSummary(configuration, job))
            .ToArray();

        // ToArray copies the database names into a new array, so the summary does not share the
        // configuration's list instance.
        var databaseSources = configuration.DatabaseSources
            .Select(source => new DatabaseSourceSummary(
                source.Id,
                source.Name,
                source.IsEnabled,
                source.Provider,
                source.Connection.Host,
                source.Connection.DatabaseNames.ToArray()))
            .ToArray();

        // Only the counts of include paths and exclude patterns go into the summary; the path
        // lists themselves are left to the detail form.
        var fileSources = configuration.FileSystemSources
            .Select(source => new FileSourceSummary(
                source.Id,
                source.Name,
                source.IsEnabled,
                source.IncludePaths.Count,
                source.ExcludePatterns.Count,
                source.Compress,
                source.Encrypt))
            .ToArray();

        // The target defaults are passed along so that a target without its own transfer settings
        // can still report a parallelism value.
        var storageTargets = configuration.StorageTargets
            .Select(target => CreateStorageTargetSummary(target, configuration.StorageTargetDefaults))
            .ToArray();

        // The three defaults objects are passed through unchanged from the loaded configuration,
        // not copied.
        return new BackupConfigurationSnapshot(jobs, databaseSources, fileSources, storageTargets, configuration.JobDefaults, configuration.FileSourceDefaults, configuration.StorageTargetDefaults);
    }

    /// <summary>
    /// Bir job kaydını detay formu için döndürür.
    /// </summary>
    public async Task<BackupJobDetail?> GetBackupJobAsync(string jobId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // If several jobs share an id that differs only in case, FirstOrDefault returns the first
        // one in list order.
        var job = configuration.Jobs.FirstOrDefault(item => string.Equals(item.Id, jobId, StringComparison.OrdinalIgnoreCase));
        // A null result means no job matched the id; callers have to handle null rather than
        // expect an exception.
        return job is null
            ? null
            : new BackupJobDetail(job.Id, job.Name, job.IsEnabled, job.ScheduleKind, job.CronExpression, job.TimeZoneId, job.MaxConcurrentRuns, job.MaxParallelism, job.EndDate, job.RetentionDays, job.DatabaseSourceIds.ToArray(), job.FileSystemSourceIds.ToArray(), job.StorageTargetIds.ToArray(), job.RansomwareProtection, job.FileBackupMode, job.FullBackupIntervalRuns);
    }

    /// <summary>
    /// Bir SQL kaynağını detay formu için döndürür.
    /// </summary>
    public async Task<DatabaseSourceDetail?> GetDatabaseSourceAsync(string sourceId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // Ids are matched with OrdinalIgnoreCase, so "Sql1" finds a source stored as "sql1".
        var source = configuration.DatabaseSources.FirstOrDefault(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        // Connection settings are read straight from the source's Connection object; the three
        // name lists are copied with ToArray.
        return source is null
            ? null
            : new DatabaseSourceDetail(source.Id, source.Name, source.IsEnabled, source.Provider, source.Connection.Host, source.Connection.Port, source.Connection.DatabaseNames.ToArray(), source.Connection.UserName, source.Connection.Password, source.Connection.UseIntegratedSecurity, source.Connection.EncryptConnection, source.Connection.TrustServerCertificate, source.BackupCommandTimeoutSeconds, source.Connection.SharedBackupPath, source.Encrypt, source.Compress);
    }

    /// <summary>
    /// Bir dosya kaynağını detay formu için döndürür.
    /// </summary>
    public async Task<FileSourceDetail?> GetFileSourceAsync(string sourceId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var source = configuration.FileSystemSources.FirstOrDefault(item => string.Equals(item.Id, sourceId, StringComparison.OrdinalIgnoreCase));
        // Unlike the summary, the detail carries the full include and exclude lists along with the
        // symlink and empty-directory flags.
        return source is null
            ? null
            : new FileSourceDetail(source.Id, source.Name, source.IsEnabled, source.IncludePaths.ToArray(), source.ExcludePatterns.ToArray(), source.FollowSymlinks, source.PreserveEmptyDirectories, source.Compress, source.Encrypt);
    }

    /// <summary>
    /// Bir storage target kaydını detay formu için döndürür.
    /// </summary>
    public async Task<StorageTargetDetail?> GetStorageTargetAsync(string targetId, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = configuration.StorageTargets.FirstOrDefault(item => string.Equals(item.Id, targetId, StringComparison.OrdinalIgnoreCase));
        // Returns null before any transfer defaults are resolved, so an unknown id never reaches
        // GetTransferDefaults.
        if (target is null)
        {
            return null;
        }

        // When the target has no transfer block, the defaults for its provider are used instead,
        // so the transfer fields below are filled in either case.
        var transfer = target.Transfer ?? configuration.StorageTargetDefaults.GetTransferDefaults(target.Provider);

        // Fields for every provider are copied, whichever provider the target uses; the flag
        // passed as target.Transfer is null tells the form that the transfer values came from the
        // defaults.
        return new StorageTargetDetail(
            target.Id,
            target.Name,
            target.IsEnabled,
            target.Provider,
            target.LocalFileSystem.DirectoryPath,
            target.NetworkShare.SharePath,
            target.NetworkShare.UserName,
            target.NetworkShare.Password,
            target.NetworkShare.Domain,
            target.S3Compatible.ServiceUrl,
            target.S3Compatible.Region,
            target.S3Compatible.BucketName,
            target.S3Compatible.Prefix,
            target.S3Compatible.AccessKeyId,
            target.S3Compatible.SecretAccessKey,
            target.S3Compatible.UseSsl,
            target.S3Compatible.ForcePathStyle,
            transfer.MaxParallelism,
            target.ImmutabilityMode,
            target.RetentionDays,
            target.AzureBlobStorage.AccountName,
            target.AzureBlobStorage.AccountKey,
            target.AzureBlobStorage.ContainerName,
            target.AzureBlobStorage.BlobPrefix,
            target.CloudDrive.RootFolderId,
            target.CloudDrive.FolderPath,
            target.CloudDrive.AccountLabel,
            target.CloudDrive.ClientId,
            target.CloudDrive.ClientSecret,
            target.CloudDrive.TenantId,
            target.CloudDrive.RefreshToken,
            target.CloudDrive.TokenExpiresAtUtc,
            target.Transfer is null,
            transfer.MultipartSizeMegabytes,
            transfer.RetryCount,
            transfer.RetryDelaySeconds,
            transfer.TimeoutSeconds,
            transfer.UseChunkedUpload,
            target.ObjectKey.Template,
            target.ObjectKey.UseTenantPartition,
            target.ObjectKey.TenantId,
            target.ObjectKey.ApplicationSegment);
    }

    /// <summary>
    /// Builds a job's summary and derives whether the job can run now from the state of the sources
    /// and targets it references.
    /// </summary>
    private static BackupJobSummary CreateJobSummary(BackupConfiguration configuration, BackupJobOptions job)
    {
        // Iterating the configuration's entries means a job id with no matching entry is not
        // counted, and a duplicate id in the job's list does not count the same source twice.
        var databaseSources = configuration.DatabaseSources
            .Where(source => job.DatabaseSourceIds.Contains(source.Id, StringComparer.OrdinalIgnoreCase))
            .ToArray();
        var fileSources = configuration.FileSystemSources
            .Where(source => job.FileSystemSourceIds.Contains(source.Id, StringComparer.OrdinalIgnoreCase))
            .ToArray();
        var storageTargets = configuration.StorageTargets
            .Where(target => job.StorageTargetIds.Contains(target.Id, StringComparer.OrdinalIgnoreCase))
            .ToArray();

        // A job has work when it references at least one database or file source; having storage
        // targets alone is not enough.
        var hasAnyWork = databaseSources.Length > 0 || fileSources.Length > 0;
        var hasInactiveSource = databaseSources.Any(source => !source.IsEnabled) || fileSources.Any(source => !source.IsEnabled);
        var hasInactiveTarget = storageTargets.Any(target => !target.IsEnabled);
        // Ready only if every condition holds; for example, an enabled job with one enabled SQL
        // source, no file sources and one enabled target is ready, but the same job with zero
        // targets, or with a disabled target, is not.
        var isReadyToRun = job.IsEnabled && hasAnyWork && storageTargets.Length > 0 && !hasInactiveSource && !hasInactiveTarget;

        return new BackupJobSummary(job.Id, job.Name, job.IsEnabled, job.ScheduleKind, job.CronExpression, databaseSources.Length, fileSources.Length, storageTargets.Length, hasInactiveSource, hasInactiveTarget, isReadyToRun);
    }

    /// <summary>
    /// Resolves the display location and the effective transfer settings so the list view can show
    /// them without loading target details.
    /// </summary>
    private static StorageTargetSummary CreateStorageTargetSummary(StorageTargetOptions target, StorageTargetDefaultsOptions targetDefaults)
    {
        var locationText = ResolveStorageLocation(target);
        var transfer = target.Transfer ?? targetDefaults.GetTransferDefaults(target.Provider);

        // The immutability flag is true for any mode other than Disabled.
        return new StorageTargetSummary(target.Id, target.Name, target.IsEnabled, target.Provider, locationText, target.ImmutabilityMode != StorageImmutabilityMode.Disabled, transfer.MaxParallelism, target.IsProvisioningManaged, target.IsPlatformManaged);
    }

    private static string ResolveStorageLocation(StorageTargetOptions target)
    {
        // Picks the one field that names where backups go for each provider; any provider not
        // listed, S3-compatible included, falls to the bucket name. For the cloud drive providers
        // a FolderPath of null, empty or only spaces falls back to RootFolderId.
        return target.Provider switch
        {
            StorageProviderKind.LocalFileSystem => target.LocalFileSystem.DirectoryPath,
            StorageProviderKind.NetworkShare => target.NetworkShare.SharePath,
            StorageProviderKind.AzureBlobStorage => target.AzureBlobStorage.ContainerName,
            StorageProviderKind.GoogleDrive or StorageProviderKind.OneDriveBusiness or StorageProviderKind.OneDrivePersonal => string.IsNullOrWhiteSpace(target.CloudDrive.FolderPath) ? target.CloudDrive.RootFolderId : target.CloudDrive.FolderPath,
            _ => target.S3Compatible.BucketName
        };
    }

}

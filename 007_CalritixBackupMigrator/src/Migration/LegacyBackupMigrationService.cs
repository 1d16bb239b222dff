/*
 * Moves backups from an old S3-compatible bucket into a new one and writes encrypted records that
 * describe them. Each call resolves the same storage provider kind and rebuilds the source and
 * destination target options with BuildTarget, so no connection state is kept between calls. The
 * copy and catalog methods take the same LegacyMigrationItem list: copying uses each item's source
 * object name and new key, and the catalog uses its run id, sizes and times. Downloaded data and
 * uploads pass through local temp files, which are deleted in finally blocks even when a step
 * fails.
 */
using System.IO;
using System.Text.Json;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Activation;

namespace Calritix.Backup.Migrator.Migration;

public sealed class LegacyBackupMigrationService
{
    /// <summary>
    /// Web defaults give camelCase property names, so catalog and configuration JSON is written in
    /// that shape.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    // Uygulamadaki varsayilan tasima ayarlariyla ayni kaynak (StorageTargetDefaultsOptions).
    private static readonly TransferOptions DefaultTransfer =
        new StorageTargetDefaultsOptions()
            .GetTransferDefaults(StorageProviderKind.CalritixMinio);

    /// <summary>
    /// Passed as the purpose argument to TenantScopedCloudEnvelope.Encrypt for run history
    /// catalogs; ConfigurationSnapshotPurpose plays the same role for configuration snapshots.
    /// </summary>
    private const string CatalogPurpose = "BackupRunHistoryCatalog.v1";
    private const string ConfigurationSnapshotPurpose = "BackupConfigurationSnapshot.v1";

    /// <summary>
    /// Every method resolves the same provider kind through this resolver, so the source and
    /// destination differ only in their target options.
    /// </summary>
    private readonly IStorageProviderResolver storageProviderResolver;

    public LegacyBackupMigrationService(IStorageProviderResolver storageProviderResolver)
    {
        this.storageProviderResolver = storageProviderResolver;
    }

    /// <summary>
    /// Path-style addressing is forced for every target. The transfer settings are copied field by
    /// field into a new TransferOptions, so each target gets its own instance rather than a
    /// reference to the shared static default.
    /// </summary>
    public static StorageTargetOptions BuildTarget(string name, MigrationTargetConnection connection)
        => new()
        {
            Name = name,
            IsEnabled = true,
            Provider = StorageProviderKind.CalritixMinio,
            S3Compatible = new S3CompatibleStorageOptions
            {
                ServiceUrl = connection.Endpoint,
                BucketName = connection.BucketName,
                AccessKeyId = connection.AccessKey,
                SecretAccessKey = connection.SecretKey,
                UseSsl = connection.UseSsl,
                ForcePathStyle = true
            },
            Transfer = new TransferOptions
            {
                MaxParallelism = DefaultTransfer.MaxParallelism,
                MultipartSizeMegabytes = DefaultTransfer.MultipartSizeMegabytes,
                RetryCount = DefaultTransfer.RetryCount,
                RetryDelaySeconds = DefaultTransfer.RetryDelaySeconds,
                TimeoutSeconds = DefaultTransfer.TimeoutSeconds,
                UseChunkedUpload = DefaultTransfer.UseChunkedUpload
            }
        };

    /// <summary>
    /// The prefix is passed straight to the provider's list call; the result is whatever that
    /// provider returns for the source bucket.
    /// </summary>
    public Task<IReadOnlyCollection<StorageObjectDescriptor>> ListSourceObjectsAsync(
        MigrationTargetConnection source,
        string prefix,
        CancellationToken cancellationToken)
    {
        IStorageProvider provider = storageProviderResolver.Resolve(StorageProviderKind.CalritixMinio);
        StorageTargetOptions options = BuildTarget("Kaynak (eski)", source);

        return provider.ListAsync(new StorageListRequest(options, prefix), cancellationToken);
    }

    // Okunamayan kaynak dosyalar icin null doner.
    public async Task<string?> TryReadSourceTextAsync(
        MigrationTargetConnection source,
        string objectKey,
        CancellationToken cancellationToken)
    {
        IStorageProvider provider = storageProviderResolver.Resolve(StorageProviderKind.CalritixMinio);
        StorageTargetOptions target = BuildTarget("Kaynak (eski)", source);
        // A new GUID in the name keeps concurrent reads from sharing one temp file.
        string tempFilePath = Path.Combine(Path.GetTempPath(), $"calritix-migrator-scan-{Guid.NewGuid():N}.tmp");
        try
        {
            StorageOperationResult download = await provider.DownloadAsync(
                new StorageDownloadRequest(target, objectKey, tempFilePath, true),
                cancellationToken).ConfigureAwait(false);

            if (!download.Succeeded)
            {
                return null;
            }

            // Trimming removes surrounding whitespace and line breaks, so a stored value with a
            // trailing newline compares equal to the bare value.
            return (await File.ReadAllTextAsync(tempFilePath, cancellationToken).ConfigureAwait(false)).Trim();
        }
        catch
        {
            return null;
        }
        finally
        {
            // Runs on every exit path, including the null returns; a failed delete is ignored so
            // cleanup never replaces the method's result.
            if (File.Exists(tempFilePath))
            {
                try { File.Delete(tempFilePath); } catch { /* tasiyan gecici dosya */ }
            }
        }
    }

    /// <summary>
    /// Returns false when the provider does not implement server-side copy. Otherwise the provider
    /// decides for this particular source and destination pair, the same check CopyObjectsAsync
    /// makes before it starts copying.
    /// </summary>
    public bool CanUseServerSideCopy(MigrationTargetConnection source, MigrationTargetConnection destination)
    {
        IStorageProvider provider = storageProviderResolver.Resolve(StorageProviderKind.CalritixMinio);
        if (provider is not IServerSideCopyStorageProvider copyProvider)
        {
            return false;
        }

        return copyProvider.SupportsServerSideCopy(
            BuildTarget("Kaynak (eski)", source),
            BuildTarget("Hedef (Chrono Backup)", destination));
    }

    /// <summary>
    /// Handles items one at a time. Each item ends in exactly one of skipped, copied or failed, so
    /// after the third of ten items onProgress receives (10, 3, key, outcome). Per-item errors are
    /// collected instead of thrown; cancellation is only thrown from the check at the top of the
    /// next iteration.
    /// </summary>
    public async Task<MigrationCopyResult> CopyObjectsAsync(
        IReadOnlyList<LegacyMigrationItem> items,
        MigrationTargetConnection source,
        MigrationTargetConnection destination,
        Func<int, int, string, LegacyMigrationItemOutcome, Task> onProgress,
        CancellationToken cancellationToken)
    {
        IStorageProvider provider = storageProviderResolver.Resolve(StorageProviderKind.CalritixMinio);
        StorageTargetOptions destinationTarget = BuildTarget("Hedef (Chrono Backup)", destination);
        StorageTargetOptions sourceTarget = BuildTarget("Kaynak (eski)", source);

        IServerSideCopyStorageProvider? serverSideCopyProvider = provider as IServerSideCopyStorageProvider;
        // Decided once for the whole batch, not per item.
        bool useServerSideCopy = serverSideCopyProvider?.SupportsServerSideCopy(sourceTarget, destinationTarget) ?? false;

        int copied = 0;
        int skipped = 0;
        int failed = 0;
        int serverSideCopied = 0;
        List<string> errors = [];

        foreach (LegacyMigrationItem item in items)
        {
            // A cancellation raised inside the try below is caught there and counted as a failure;
            // this check then stops the loop before the next item.
            cancellationToken.ThrowIfCancellationRequested();

            LegacyMigrationItemOutcome outcome = LegacyMigrationItemOutcome.Failed;

            try
            {
                // Hedefte ayni key zaten varsa obje atlanir.
                IReadOnlyCollection<StorageObjectDescriptor> existingAtPath = await provider.ListAsync(
                    new StorageListRequest(destinationTarget, item.NewObjectKey),
                    cancellationToken).ConfigureAwait(false);

                // Slashes at both ends are trimmed and case is ignored, so "a/b.bak/" and
                // "A/B.BAK" count as the same object and the item is skipped.
                string normalizedNewKey = item.NewObjectKey.Trim('/');
                if (existingAtPath.Any(
                        o => string.Equals(o.ObjectKey.Trim('/'), normalizedNewKey, StringComparison.OrdinalIgnoreCase)))
                {
                    skipped++;
                    outcome = LegacyMigrationItemOutcome.Skipped;
                }
                else
                {
                    bool handledByServerSideCopy = false;

                    // Once server-side kopya denenir; olmazsa Download/Upload yoluna dusulur.
                    if (useServerSideCopy)
                    {
                        StorageOperationResult copy = await serverSideCopyProvider!.CopyAsync(
                            new StorageCopyRequest(sourceTarget, item.Source.RemoteObjectName, destinationTarget, item.NewObjectKey),
                            cancellationToken).ConfigureAwait(false);

                        // A copy result that is not successful is not recorded as a failure; the
                        // item falls through to the download and upload path. An exception from
                        // CopyAsync goes to the catch instead and gets no fallback.
                        if (copy.Succeeded)
                        {
                            copied++;
                            serverSideCopied++;
                            outcome = LegacyMigrationItemOutcome.ServerSideCopied;
                            handledByServerSideCopy = true;
                        }
                    }

                    if (!handledByServerSideCopy)
                    {
                        (bool ok, string? error) = await TransferThroughTempFileAsync(item).ConfigureAwait(false);
                        if (ok)
                        {
                            copied++;
                            outcome = LegacyMigrationItemOutcome.Copied;
                        }
                        else
                        {
                            failed++;
                            // The local function always returns a message when ok is false, so the
                            // null-forgiving operator holds here.
                            errors.Add(error!);
                            outcome = LegacyMigrationItemOutcome.Failed;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                failed++;
                errors.Add($"{source.BucketName}/{item.Source.RemoteObjectName}: {exception.Message}");
                outcome = LegacyMigrationItemOutcome.Failed;
            }

            // Progress is reported after every item, including skipped and failed ones, with the
            // running total of processed items.
            if (onProgress is not null)
            {
                await onProgress(items.Count, copied + skipped + failed, item.NewObjectKey, outcome).ConfigureAwait(false);
            }
        }

        return new MigrationCopyResult(items.Count, copied, skipped, failed, serverSideCopied, errors);

        // Local function that captures the provider, the targets and the cancellation token from
        // the enclosing method. Download or upload failures come back as a message; exceptions
        // propagate to the per-item catch in the loop.
        async Task<(bool Ok, string? Error)> TransferThroughTempFileAsync(LegacyMigrationItem item)
        {
            string? tempFilePath = null;
            try
            {
                tempFilePath = Path.Combine(Path.GetTempPath(), $"calritix-migrator-{Guid.NewGuid():N}.tmp");
                StorageOperationResult download = await provider.DownloadAsync(
                    new StorageDownloadRequest(sourceTarget, item.Source.RemoteObjectName, tempFilePath, true),
                    cancellationToken).ConfigureAwait(false);
                if (!download.Succeeded)
                {
                    return (false, $"Indirilemedi ({source.BucketName}/{item.Source.RemoteObjectName}): {download.Message}");
                }

                StorageOperationResult upload = await provider.UploadAsync(
                    new StorageUploadRequest(destinationTarget, tempFilePath, item.NewObjectKey, false, null),
                    cancellationToken).ConfigureAwait(false);
                if (!upload.Succeeded)
                {
                    return (false, $"Yuklenemedi ({item.NewObjectKey}): {upload.Message}");
                }

                return (true, null);
            }
            finally
            {
                // The path stays null only if building it throws, so the null test guards cleanup
                // for that case.
                if (tempFilePath is not null && File.Exists(tempFilePath))
                {
                    try { File.Delete(tempFilePath); } catch { /* tasiyan gecici dosya */ }
                }
            }
        }
    }

    /// <summary>
    /// Groups items by source run id and uploads one encrypted catalog object per group. A failed
    /// group is counted and logged, and the remaining groups are still processed. The result
    /// reports the group count, not the item count.
    /// </summary>
    public async Task<MigrationCatalogResult> UploadCatalogAsync(
        IReadOnlyList<LegacyMigrationItem> items,
        MigrationTargetConnection destination,
        Guid tenantId,
        Guid subscriptionId,
        Guid? tenantMachineId,
        string clientApiKey,
        CancellationToken cancellationToken)
    {
        IStorageProvider provider = storageProviderResolver.Resolve(StorageProviderKind.CalritixMinio);
        StorageTargetOptions destinationTarget = BuildTarget("Hedef (Chrono Backup)", destination);

        // Her RunId grubu icin tek bir gecmis kaydi; gruptaki her obje ayri bir hedef kaydi olur.
        List<IGrouping<string, LegacyMigrationItem>> runGroups = [.. items.GroupBy(i => i.Source.RunId)];

        int uploaded = 0;
        int failed = 0;
        List<string> errors = [];

        foreach (IGrouping<string, LegacyMigrationItem> group in runGroups)
        {
            cancellationToken.ThrowIfCancellationRequested();

            string? tempFilePath = null;
            try
            {
                List<LegacyMigrationItem> groupItems = [.. group];
                // A group always has at least one item, so index 0 exists. Its start time and
                // database name stand for the whole run.
                LegacyBackupDetail first = groupItems[0].Source;

                List<BackupTargetHistoryItem> targets = [.. groupItems.Select(i => new BackupTargetHistoryItem(
                    "legacy-migration",
                    "Eski Yedekleme Araci",
                    StorageProviderKind.CalritixMinio,
                    BackupTargetStatus.Uploaded,
                    "Calritix.Backup.Migrator ile tasindi.",
                    i.NewObjectKey,
                    i.Source.SizeBytes,
                    i.Source.DatabaseName))];

                BackupRunHistoryItem run = new(
                    RunId: group.Key,
                    Status: BackupRunStatus.Succeeded,
                    StartedAt: first.StartedAt,
                    FinishedAt: groupItems.Max(i => i.Source.FinishedAt ?? i.Source.StartedAt),
                    Message: "Eski yedekleme aracindan tasindi (Calritix.Backup.Migrator).",
                    DatabaseName: first.DatabaseName,
                    BackupFilePath: null,
                    BackupSizeBytes: groupItems.Sum(i => i.Source.SizeBytes),
                    TargetResults: targets);

                // The run record is serialized with the web options and then encrypted for the
                // tenant with the client API key and the catalog purpose.
                byte[] snapshot = JsonSerializer.SerializeToUtf8Bytes(run, SerializerOptions);
                byte[] encrypted = TenantScopedCloudEnvelope.Encrypt(CatalogPurpose, clientApiKey, tenantId, snapshot);

                // Her RunId icin ayri bir katalog dosyasi yuklenir.
                tempFilePath = Path.Combine(Path.GetTempPath(), $"calritix-migrator-catalog-{group.Key}.tmp");
                await File.WriteAllBytesAsync(tempFilePath, encrypted, cancellationToken).ConfigureAwait(false);

                // A null machine id is passed through as null, so catalogs can be written for a
                // subscription without a machine.
                // A run's record is rebuilt from the same legacy rows on a re-run, so an object
                // already there from an earlier run is replaced rather than reported as failed.
                string objectKey = LegacyObjectKeyBuilder.BuildCatalogObjectKey(
                    tenantId.ToString(), subscriptionId.ToString(), tenantMachineId?.ToString(), group.Key);
                StorageOperationResult upload = await provider.UploadAsync(
                    new StorageUploadRequest(destinationTarget, tempFilePath, objectKey, Overwrite: true),
                    cancellationToken).ConfigureAwait(false);
                if (!upload.Succeeded)
                {
                    failed++;
                    errors.Add($"Katalog yuklenemedi (RunId={group.Key}): {upload.Message}");
                    continue;
                }

                uploaded++;
            }
            catch (Exception exception)
            {
                failed++;
                errors.Add($"RunId={group.Key}: {exception.Message}");
            }
            finally
            {
                if (tempFilePath is not null && File.Exists(tempFilePath))
                {
                    try { File.Delete(tempFilePath); } catch { /* tasiyan gecici dosya */ }
                }
            }
        }

        return new MigrationCatalogResult(runGroups.Count, uploaded, failed, errors);
    }

    /// <summary>
    /// Serializes the whole configuration, encrypts it with the configuration-snapshot purpose and
    /// uploads it, replacing any existing snapshot for the machine. A machine id is required here,
    /// unlike for catalogs. Returns the upload's success flag; exceptions are not caught and reach
    /// the caller.
    /// </summary>
    public async Task<bool> UploadBackupConfigurationAsync(
        BackupConfiguration configuration,
        MigrationTargetConnection destination,
        Guid tenantId,
        Guid subscriptionId,
        Guid tenantMachineId,
        string clientApiKey,
        CancellationToken cancellationToken)
    {
        IStorageProvider provider = storageProviderResolver.Resolve(StorageProviderKind.CalritixMinio);
        StorageTargetOptions destinationTarget = BuildTarget("Hedef (Chrono Backup)", destination);

        byte[] json = JsonSerializer.SerializeToUtf8Bytes(configuration, SerializerOptions);
        // Encryption runs before the try, so a failure here throws before any temp file is
        // created.
        byte[] encrypted = TenantScopedCloudEnvelope.Encrypt(ConfigurationSnapshotPurpose, clientApiKey, tenantId, json);

        string? tempFilePath = null;
        try
        {
            tempFilePath = Path.Combine(Path.GetTempPath(), $"calritix-migrator-config-{Guid.NewGuid():N}.tmp");
            await File.WriteAllBytesAsync(tempFilePath, encrypted, cancellationToken).ConfigureAwait(false);

            string objectKey = LegacyObjectKeyBuilder.BuildConfigSnapshotObjectKey(
                tenantId.ToString(), subscriptionId.ToString(), tenantMachineId.ToString());

            StorageOperationResult upload = await provider.UploadAsync(
                new StorageUploadRequest(destinationTarget, tempFilePath, objectKey, Overwrite: true),
                cancellationToken).ConfigureAwait(false);

            return upload.Succeeded;
        }
        finally
        {
            if (tempFilePath is not null && File.Exists(tempFilePath))
            {
                try { File.Delete(tempFilePath); } catch { /* tasiyan gecici dosya */ }
            }
        }
    }
}

/*
 * Copies single run records to the storage target and reads them back. TryUploadAsync and
 * DownloadCatalogAsync both go through the same steps: ResolveTargetAsync picks the target,
 * TryResolveScope supplies the tenant GUID and client API key, and BuildCatalogPrefix gives the
 * folder that ListCatalogAsync scans and that uploads write into. Each record passes through its
 * own temporary file, because the provider API uploads from a path and downloads to one.
 * DeleteQuietly removes that file in a finally block whatever the outcome.
 */
using System.Security.Cryptography;
using System.Text.Json;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Activation;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Infrastructure.History;

/// <summary>
/// Keeps a copy of every run record on the platform-managed target, one object per run under the
/// tenant's "_catalog" folder, the layout and sealing the migrator writes: web-style JSON sealed
/// with TenantScopedCloudEnvelope under the provisioned client API key and the tenant id, so a
/// reinstalled service of the same tenant can get its history back.
/// </summary>
public sealed class PlatformStorageBackupRunHistoryCloudSync : IBackupRunHistoryCloudSync
{
    private const string CatalogSegment = "_catalog";
    /// <summary>
    /// Passed to both Encrypt and Decrypt; an object sealed under one value does not open under
    /// another, so changing it cuts off every catalog object already written.
    /// </summary>
    private const string CatalogPurpose = "BackupRunHistoryCatalog.v1";

    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    private readonly IBackupConfigurationStore configurationStore;
    private readonly IStorageProviderResolver storageProviderResolver;
    private readonly IProvisioningSettingsReader provisioningReader;
    private readonly ILogger<PlatformStorageBackupRunHistoryCloudSync> logger;

    public PlatformStorageBackupRunHistoryCloudSync(
        IBackupConfigurationStore configurationStore,
        IStorageProviderResolver storageProviderResolver,
        IProvisioningSettingsReader provisioningReader,
        ILogger<PlatformStorageBackupRunHistoryCloudSync> logger)
    {
        this.configurationStore = configurationStore;
        this.storageProviderResolver = storageProviderResolver;
        this.provisioningReader = provisioningReader;
        this.logger = logger;
    }

    /// <summary>
    /// Best-effort: with no platform target or no client API key nothing is sent, and any failure
    /// is logged, never thrown.
    /// </summary>
    public async Task TryUploadAsync(BackupRunHistoryItem item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);

        // Declared outside the try so the finally can reach it; it stays null if the method leaves
        // before writing, and DeleteQuietly ignores null.
        string? temporaryFilePath = null;
        try
        {
            // Passing null makes the target come from the saved configuration rather than from the
            // caller.
            var target = await ResolveTargetAsync(null, cancellationToken).ConfigureAwait(false);
            if (target is null || !TryResolveScope(target, out var tenantId, out var clientApiKey))
            {
                return;
            }

            // Tenant id and client API key come from TryResolveScope, the same source
            // DownloadCatalogAsync uses, so a record sealed here opens there on a machine with the
            // same key and tenant.
            var envelope = TenantScopedCloudEnvelope.Encrypt(CatalogPurpose, clientApiKey, tenantId, JsonSerializer.SerializeToUtf8Bytes(item, SerializerOptions));
            // The "N" GUID format gives 32 hex digits with no hyphens, so concurrent uploads never
            // share a file.
            temporaryFilePath = Path.Combine(Path.GetTempPath(), $"calritix-history-{Guid.NewGuid():N}.json");
            await File.WriteAllBytesAsync(temporaryFilePath, envelope, cancellationToken).ConfigureAwait(false);

            // The object key is the prefix plus the cleaned RunId plus ".json". Overwrite replaces
            // any object already stored for that run. Two RunIds that differ only in replaced
            // characters map to one key, and the later upload wins.
            var result = await storageProviderResolver.Resolve(target.Provider).UploadAsync(
                new StorageUploadRequest(target, temporaryFilePath, BuildCatalogPrefix(target) + SanitizeRunId(item.RunId) + ".json", Overwrite: true),
                cancellationToken).ConfigureAwait(false);
            // Provider failures arrive as a result rather than an exception, so they are logged
            // separately from the catch below.
            if (!result.Succeeded)
            {
                logger.LogWarning("Backup history record {RunId} could not be sent to the cloud catalog: {Message}", item.RunId, result.Message);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Backup history record {RunId} could not be sent to the cloud catalog.", item.RunId);
        }
        finally
        {
            DeleteQuietly(temporaryFilePath);
        }
    }

    public async Task<bool> HasCloudCatalogAsync(StorageTargetOptions? target = null, CancellationToken cancellationToken = default)
    {
        // Scope is not checked here, so a target counts as having a catalog even when this machine
        // lacks the key to open it.
        var resolvedTarget = await ResolveTargetAsync(target, cancellationToken).ConfigureAwait(false);
        if (resolvedTarget is null)
        {
            return false;
        }

        var objects = await ListCatalogAsync(resolvedTarget, cancellationToken).ConfigureAwait(false);
        // True as soon as any ".json" object sits under the prefix, whether or not it is readable.
        return objects.Count > 0;
    }

    /// <summary>
    /// Objects that cannot be downloaded, opened with this machine's client API key and tenant, or
    /// read as a run record are skipped, so one bad object does not hide the rest of the catalog.
    /// </summary>
    public async Task<IReadOnlyCollection<BackupRunHistoryItem>> DownloadCatalogAsync(StorageTargetOptions? target = null, CancellationToken cancellationToken = default)
    {
        var resolvedTarget = await ResolveTargetAsync(target, cancellationToken).ConfigureAwait(false);
        if (resolvedTarget is null || !TryResolveScope(resolvedTarget, out var tenantId, out var clientApiKey))
        {
            // Without a target or scope nothing is listed, and the caller sees an empty catalog.
            return Array.Empty<BackupRunHistoryItem>();
        }

        // Resolved once and reused for every object in the loop.
        var provider = storageProviderResolver.Resolve(resolvedTarget.Provider);
        var objects = await ListCatalogAsync(resolvedTarget, cancellationToken).ConfigureAwait(false);
        var items = new List<BackupRunHistoryItem>();
        foreach (var storageObject in objects)
        {
            // Each object gets a fresh temporary path; the finally deletes it even when the loop
            // continues after a failed download.
            var temporaryFilePath = Path.Combine(Path.GetTempPath(), $"calritix-history-{Guid.NewGuid():N}.json");
            try
            {
                var download = await provider.DownloadAsync(
                    new StorageDownloadRequest(resolvedTarget, storageObject.ObjectKey, temporaryFilePath, Overwrite: true),
                    cancellationToken).ConfigureAwait(false);
                if (!download.Succeeded)
                {
                    logger.LogWarning("Cloud history record {ObjectKey} could not be downloaded: {Message}", storageObject.ObjectKey, download.Message);
                    continue;
                }

                var envelope = await File.ReadAllBytesAsync(temporaryFilePath, cancellationToken).ConfigureAwait(false);
                // Decryption comes before parsing, so a wrong key or tenant fails here, before any
                // JSON is read.
                var item = JsonSerializer.Deserialize<BackupRunHistoryItem>(
                    TenantScopedCloudEnvelope.Decrypt(CatalogPurpose, clientApiKey, tenantId, envelope),
                    SerializerOptions);
                // Same rule as the local store: records without a RunId are dropped.
                if (item is not null && !string.IsNullOrWhiteSpace(item.RunId))
                {
                    items.Add(item);
                }
            }
            catch (Exception ex) when (ex is JsonException or CryptographicException)
            {
                // Only JSON and cryptographic errors are caught here. Other exceptions, such as
                // file I/O errors, leave the loop and end the whole download, unlike in
                // TryUploadAsync.
                logger.LogWarning(ex, "Cloud history record {ObjectKey} is not a readable run record.", storageObject.ObjectKey);
            }
            finally
            {
                DeleteQuietly(temporaryFilePath);
            }
        }

        return items;
    }

    private async Task<IReadOnlyCollection<StorageObjectDescriptor>> ListCatalogAsync(StorageTargetOptions target, CancellationToken cancellationToken)
    {
        var prefix = BuildCatalogPrefix(target);
        var objects = await storageProviderResolver.Resolve(target.Provider)
            .ListAsync(new StorageListRequest(target, prefix), cancellationToken)
            .ConfigureAwait(false);
        // The listing may return other objects under the prefix; only keys ending in ".json", in
        // any case, are treated as records.
        return objects
            .Where(static item => item.ObjectKey.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            .ToArray();
    }

    /// <summary>
    /// A given target is used as it is; otherwise the first platform-managed, tenant-partitioned
    /// target with a tenant and subscription id, the same one the configuration snapshot goes to.
    /// </summary>
    private async Task<StorageTargetOptions?> ResolveTargetAsync(StorageTargetOptions? target, CancellationToken cancellationToken)
    {
        if (target is not null)
        {
            return target;
        }

        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        // The first match in configuration order wins when several targets qualify.
        var platformTarget = configuration.StorageTargets.FirstOrDefault(candidate =>
            candidate.IsPlatformManaged
            && candidate.ObjectKey.UseTenantPartition
            && !string.IsNullOrWhiteSpace(candidate.ObjectKey.TenantId)
            && !string.IsNullOrWhiteSpace(candidate.ObjectKey.SubscriptionId));
        if (platformTarget is not null)
        {
            // Transfer settings are filled from the provider defaults only when they are unset; a
            // target passed in by the caller is never changed.
            platformTarget.Transfer ??= configuration.StorageTargetDefaults.GetTransferDefaults(platformTarget.Provider);
        }

        return platformTarget;
    }

    /// <summary>
    /// The envelope is bound to the tenant id (a GUID) and the provisioned client API key.
    /// </summary>
    private bool TryResolveScope(StorageTargetOptions target, out Guid tenantId, out string clientApiKey)
    {
        // Missing provisioning settings or a missing key both become an empty string, which the
        // check below rejects.
        clientApiKey = provisioningReader.TryReadGeneralSettings()?.PlatformApiKey ?? string.Empty;
        // The tenant id must parse as a GUID; an id such as "t1" is enough for the prefix but
        // skips the target here.
        if (!Guid.TryParse(target.ObjectKey.TenantId, out tenantId) || string.IsNullOrWhiteSpace(clientApiKey))
        {
            logger.LogWarning("History catalog of target {TargetName} skipped: no tenant id or no client API key.", target.Name);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Example: tenant t1, subscription s1, no client id and application "chrono-backup" give
    /// "tenants/t1/subscriptions/s1/apps/chrono-backup/_catalog/".
    /// </summary>
    private static string BuildCatalogPrefix(StorageTargetOptions target)
    {
        var objectKey = target.ObjectKey;
        // With client id "c1", tenant "t1", subscription "s1" and no application segment the
        // prefix is "tenants/t1/subscriptions/s1/clients/c1/apps/chrono-backup/_catalog/". All
        // segments are trimmed.
        var clientSegment = string.IsNullOrWhiteSpace(objectKey.ClientId) ? string.Empty : $"clients/{objectKey.ClientId.Trim()}/";
        var application = string.IsNullOrWhiteSpace(objectKey.ApplicationSegment) ? "chrono-backup" : objectKey.ApplicationSegment.Trim();
        return $"tenants/{objectKey.TenantId.Trim()}/subscriptions/{objectKey.SubscriptionId.Trim()}/{clientSegment}apps/{application}/{CatalogSegment}/";
    }

    private static string SanitizeRunId(string runId)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        // The invalid set depends on the operating system, so '/' is added explicitly. On Windows,
        // "run:1/a" becomes "run_1_a".
        return new string(runId.Select(character => invalidCharacters.Contains(character) || character == '/' ? '_' : character).ToArray());
    }

    private static void DeleteQuietly(string? filePath)
    {
        if (filePath is null)
        {
            return;
        }

        try
        {
            // Only I/O and access errors are swallowed below; deleting an absent file does not
            // throw.
            File.Delete(filePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Geçici dosya silinemezse işlem sonucu değişmez.
        }
    }
}

using System.Security.Cryptography;
using System.Text.Json;

using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Activation;

using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Infrastructure.Configuration;

/// <summary>
/// Keeps one snapshot of the backup configuration on the platform-managed target, at
/// tenants/{tenant}/subscriptions/{subscription}/clients/{client}/apps/{application}/_config/backup-settings.enc,
/// the key the legacy migrator also writes. The snapshot is web-style JSON sealed with
/// TenantScopedCloudEnvelope under the provisioned client API key and the tenant id, so a
/// reinstalled machine of the same tenant can restore it. It works through the storage providers
/// only; it must not depend on IBackupConfigurationStore, which depends on it.
/// </summary>
public sealed class PlatformStorageBackupConfigurationCloudSync : IBackupConfigurationCloudSync
{
    private const string SnapshotPurpose = "BackupConfigurationSnapshot.v1";
    private const string ConfigSegment = "_config";
    private const string SnapshotFileName = "backup-settings.enc";

    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    private readonly IStorageProviderResolver storageProviderResolver;
    private readonly IProvisioningSettingsReader provisioningReader;
    private readonly ICloudRecoveryGate recoveryGate;
    private readonly ILogger<PlatformStorageBackupConfigurationCloudSync> logger;

    public PlatformStorageBackupConfigurationCloudSync(
        IStorageProviderResolver storageProviderResolver,
        IProvisioningSettingsReader provisioningReader,
        ICloudRecoveryGate recoveryGate,
        ILogger<PlatformStorageBackupConfigurationCloudSync> logger)
    {
        this.storageProviderResolver = storageProviderResolver;
        this.provisioningReader = provisioningReader;
        this.recoveryGate = recoveryGate;
        this.logger = logger;
    }

    /// <summary>
    /// Replaces the snapshot. A target without tenant scope, a missing client API key or an upload
    /// the provider reports as failed is logged and skipped; an exception the provider throws
    /// reaches the caller (the configuration store logs it). Until the cloud recovery is resolved, a
    /// configuration without jobs (a fresh install's platform target) is not uploaded, so the
    /// snapshot an earlier installation left stays there to be offered.
    /// </summary>
    public async Task TryUploadAsync(StorageTargetOptions target, BackupConfiguration configuration, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(configuration);

        if (configuration.Jobs.Count == 0 && !recoveryGate.WaitForResolutionAsync(CancellationToken.None).IsCompleted)
        {
            logger.LogInformation("Bulut kurtarma sonuçlanmadı; işi olmayan yapılandırma bulut anlık görüntüsünün yerine yüklenmedi.");
            return;
        }

        if (!TryResolveScope(target, out var tenantId, out var clientApiKey, out var objectKey))
        {
            return;
        }

        var envelope = TenantScopedCloudEnvelope.Encrypt(
            SnapshotPurpose,
            clientApiKey,
            tenantId,
            JsonSerializer.SerializeToUtf8Bytes(configuration, SerializerOptions));
        var temporaryFilePath = Path.Combine(Path.GetTempPath(), $"calritix-config-snapshot-{Guid.NewGuid():N}.tmp");
        try
        {
            await File.WriteAllBytesAsync(temporaryFilePath, envelope, cancellationToken).ConfigureAwait(false);
            var result = await storageProviderResolver.Resolve(target.Provider)
                .UploadAsync(new StorageUploadRequest(target, temporaryFilePath, objectKey, Overwrite: true), cancellationToken)
                .ConfigureAwait(false);
            if (!result.Succeeded)
            {
                logger.LogWarning("Yapılandırma anlık görüntüsü platform depolamasına yüklenemedi ({ObjectKey}): {Message}", objectKey, result.Message);
            }
        }
        finally
        {
            TryDelete(temporaryFilePath);
        }
    }

    public async Task<bool> HasCloudSnapshotAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);

        if (!TryBuildObjectKey(target, out var objectKey))
        {
            return false;
        }

        var objects = await storageProviderResolver.Resolve(target.Provider)
            .ListAsync(new StorageListRequest(target, objectKey), cancellationToken)
            .ConfigureAwait(false);
        return objects.Any(item => string.Equals(item.ObjectKey, objectKey, StringComparison.Ordinal));
    }

    /// <summary>
    /// Null when there is no snapshot, or it cannot be downloaded or opened with this machine's
    /// client API key and tenant.
    /// </summary>
    public async Task<BackupConfiguration?> DownloadSnapshotAsync(StorageTargetOptions target, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(target);

        if (!TryResolveScope(target, out var tenantId, out var clientApiKey, out var objectKey))
        {
            return null;
        }

        var temporaryFilePath = Path.Combine(Path.GetTempPath(), $"calritix-config-snapshot-{Guid.NewGuid():N}.tmp");
        try
        {
            var result = await storageProviderResolver.Resolve(target.Provider)
                .DownloadAsync(new StorageDownloadRequest(target, objectKey, temporaryFilePath, Overwrite: true), cancellationToken)
                .ConfigureAwait(false);
            if (!result.Succeeded || !File.Exists(temporaryFilePath))
            {
                logger.LogInformation("Platform depolamasında yapılandırma anlık görüntüsü alınamadı ({ObjectKey}): {Message}", objectKey, result.Message);
                return null;
            }

            var envelope = await File.ReadAllBytesAsync(temporaryFilePath, cancellationToken).ConfigureAwait(false);
            var json = TenantScopedCloudEnvelope.Decrypt(SnapshotPurpose, clientApiKey, tenantId, envelope);
            return JsonSerializer.Deserialize<BackupConfiguration>(json, SerializerOptions);
        }
        catch (Exception exception) when (exception is CryptographicException or JsonException)
        {
            logger.LogWarning(exception, "Yapılandırma anlık görüntüsü açılamadı ({ObjectKey}).", objectKey);
            return null;
        }
        finally
        {
            TryDelete(temporaryFilePath);
        }
    }

    private bool TryResolveScope(StorageTargetOptions target, out Guid tenantId, out string clientApiKey, out string objectKey)
    {
        tenantId = Guid.Empty;
        clientApiKey = provisioningReader.TryReadGeneralSettings()?.PlatformApiKey ?? string.Empty;
        if (!TryBuildObjectKey(target, out objectKey) || !Guid.TryParse(target.ObjectKey.TenantId, out tenantId))
        {
            logger.LogWarning("Hedef '{TargetName}' kiracı bölümlü bir platform hedefi değil; yapılandırma anlık görüntüsü atlandı.", target.Name);
            return false;
        }

        if (string.IsNullOrWhiteSpace(clientApiKey))
        {
            logger.LogWarning("Provizyon dosyasında platform API anahtarı yok; yapılandırma anlık görüntüsü atlandı.");
            return false;
        }

        return true;
    }

    private static bool TryBuildObjectKey(StorageTargetOptions target, out string objectKey)
    {
        var keyOptions = target.ObjectKey;
        if (!keyOptions.UseTenantPartition
            || string.IsNullOrWhiteSpace(keyOptions.TenantId)
            || string.IsNullOrWhiteSpace(keyOptions.SubscriptionId))
        {
            objectKey = string.Empty;
            return false;
        }

        var application = string.IsNullOrWhiteSpace(keyOptions.ApplicationSegment) ? "chrono-backup" : keyOptions.ApplicationSegment.Trim();
        objectKey = $"tenants/{keyOptions.TenantId.Trim()}/subscriptions/{keyOptions.SubscriptionId.Trim()}/clients/{keyOptions.ClientId.Trim()}/apps/{application}/{ConfigSegment}/{SnapshotFileName}";
        return true;
    }

    private static void TryDelete(string filePath)
    {
        try
        {
            File.Delete(filePath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}

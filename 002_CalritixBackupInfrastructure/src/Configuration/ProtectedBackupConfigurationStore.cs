/*
 * Loads and saves the backup configuration as JSON encrypted with LocalSecretProtector, using a
 * configured purpose and key directory. Loading returns a default configuration when the file is
 * absent or decodes to null. Saving writes to a temporary file and then moves it over the target.
 * Only after that does it try to upload the configuration to a platform-managed storage target
 * through the cloud sync service. Any failure in that upload step is logged rather than thrown.
 */
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Paths;
using Calritix.Platform.Common.Security;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Json;

namespace Calritix.Backup.Infrastructure.Configuration;

public sealed class ProtectedBackupConfigurationStore : IBackupConfigurationStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly ProtectedBackupConfigurationStoreOptions options;
    private readonly IBackupConfigurationCloudSync cloudSync;
    private readonly ILogger<ProtectedBackupConfigurationStore> logger;

    public ProtectedBackupConfigurationStore(
        IOptions<ProtectedBackupConfigurationStoreOptions> options,
        IBackupConfigurationCloudSync cloudSync,
        ILogger<ProtectedBackupConfigurationStore> logger)
    {
        this.options = options.Value;
        this.cloudSync = cloudSync;
        this.logger = logger;
    }

    public async Task<BackupConfiguration> LoadAsync(CancellationToken cancellationToken = default)
    {
        if (!File.Exists(options.FilePath))
        {
            return new BackupConfiguration();
        }

        // Errors from reading, decrypting or parsing are not caught here and reach the caller.
        var encryptedPayload = await File.ReadAllBytesAsync(options.FilePath, cancellationToken).ConfigureAwait(false);
        // This uses the same Purpose and KeyDirectory that SaveAsync passes to Protect.
        var serializedPayload = LocalSecretProtector.Unprotect(
            options.Purpose,
            encryptedPayload,
            options.KeyDirectory);

        return JsonSerializer.Deserialize<BackupConfiguration>(serializedPayload, SerializerOptions)
            ?? new BackupConfiguration();
    }

    public async Task SaveAsync(
        BackupConfiguration configuration,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);

        // GetDirectoryName is empty for a bare file name, and in that case no folder is created.
        var directoryPath = Path.GetDirectoryName(options.FilePath);
        if (!string.IsNullOrWhiteSpace(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        var serializedPayload = JsonSerializer.SerializeToUtf8Bytes(configuration, SerializerOptions);
        var encryptedPayload = LocalSecretProtector.Protect(
            options.Purpose,
            serializedPayload,
            options.KeyDirectory,
            ServiceSecretKeyLocation.SecureDirectory);
        // Writing to a sibling .tmp file first and then moving it over the target means an
        // interrupted write leaves the previous configuration in place instead of a half-written
        // target file.
        var temporaryFilePath = options.FilePath + ".tmp";

        await File.WriteAllBytesAsync(temporaryFilePath, encryptedPayload, cancellationToken).ConfigureAwait(false);
        File.Move(temporaryFilePath, options.FilePath, overwrite: true);

        // Yerel kayit basarili oldu. Bulut yedegini (platform), yerel diski onemsizlestecek bir rapor-
        // lamanin basarisina baglamiyoruz; bulut taramasimin her turlu hatasi yutulup loglanir.
        try
        {
            // Only the first target that is platform-managed and uses tenant partitioning, with
            // both a tenant id and a subscription id set, is synced. If no target qualifies, no
            // upload is attempted.
            var platformTarget = configuration.StorageTargets.FirstOrDefault(target =>
                target.IsPlatformManaged
                && target.ObjectKey.UseTenantPartition
                && !string.IsNullOrWhiteSpace(target.ObjectKey.TenantId)
                && !string.IsNullOrWhiteSpace(target.ObjectKey.SubscriptionId));
            if (platformTarget is not null)
            {
                // Cancellation during the upload is also caught and logged, because the catch
                // accepts every exception type. The local save has already completed by this
                // point.
                await cloudSync.TryUploadAsync(platformTarget, configuration, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Backup configuration cloud sync could not be attempted after local save.");
        }
    }
}

public sealed class ProtectedBackupConfigurationStoreOptions
{
    /// <summary>
    /// The default file sits under the service's persistent data root for Backup.
    /// </summary>
    public string FilePath { get; set; } = Path.Combine(
        CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "backup-settings.enc");

    public string Purpose { get; set; } = "Calritix.Backup.Configuration.v1";

    public string KeyDirectory { get; set; } = ServiceSecretKeyLocation.GetKeyDirectory();
}

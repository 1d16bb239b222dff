using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// Deletes a held copy from its storage target and then drops its hold. A hold is a soft lock:
/// until its PurgeAfterUtc has passed the copy is not deleted, whoever asks.
/// </summary>
public sealed class BackupRetentionHoldPurger : IBackupRetentionHoldPurger
{
    private readonly IBackupRetentionHoldStore holdStore;
    private readonly IBackupConfigurationStore configurationStore;
    private readonly IStorageProviderResolver storageProviderResolver;
    private readonly ILogger<BackupRetentionHoldPurger> logger;

    public BackupRetentionHoldPurger(
        IBackupRetentionHoldStore holdStore,
        IBackupConfigurationStore configurationStore,
        IStorageProviderResolver storageProviderResolver,
        ILogger<BackupRetentionHoldPurger> logger)
    {
        this.holdStore = holdStore;
        this.configurationStore = configurationStore;
        this.storageProviderResolver = storageProviderResolver;
        this.logger = logger;
    }

    /// <summary>
    /// False, with the hold kept, when there is no such hold, it has not yet expired, its target
    /// is no longer configured or the delete fails; a later call can try again.
    /// </summary>
    public async Task<bool> PurgeAsync(string runId, string targetId, string objectKey, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(runId);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetId);
        ArgumentException.ThrowIfNullOrWhiteSpace(objectKey);

        var holds = await holdStore.ListAllAsync(cancellationToken).ConfigureAwait(false);
        var hold = holds.FirstOrDefault(item =>
            string.Equals(item.RunId, runId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(item.TargetId, targetId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(item.ObjectKey, objectKey, StringComparison.OrdinalIgnoreCase));
        if (hold is null || hold.PurgeAfterUtc > DateTimeOffset.UtcNow)
        {
            return false;
        }

        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = configuration.StorageTargets.FirstOrDefault(candidate =>
            string.Equals(candidate.Id, hold.TargetId, StringComparison.OrdinalIgnoreCase));
        if (target is null)
        {
            logger.LogWarning("Held copy {ObjectKey} cannot be purged: storage target {TargetId} is not configured.", hold.ObjectKey, hold.TargetId);
            return false;
        }

        target.Transfer ??= configuration.StorageTargetDefaults.GetTransferDefaults(target.Provider);
        var result = await storageProviderResolver.Resolve(target.Provider)
            .DeleteAsync(new StorageDeleteRequest(target, hold.ObjectKey), cancellationToken)
            .ConfigureAwait(false);
        if (!result.Succeeded)
        {
            logger.LogWarning("Held copy {ObjectKey} could not be deleted from {TargetName}: {Message}", hold.ObjectKey, target.Name, result.Message);
            return false;
        }

        await holdStore.RemoveAsync([(hold.RunId, hold.TargetId, hold.ObjectKey)], cancellationToken).ConfigureAwait(false);
        return true;
    }
}

using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Infrastructure.Recovery;

/// <summary>
/// Offers to bring back, from the platform-managed target, the settings snapshot and the history
/// catalog of an earlier installation, and applies what the user accepts. Only what is missing
/// locally is offered: settings with jobs when no job is configured, history when none is
/// recorded.
/// </summary>
public sealed class CloudRecoveryService : ICloudRecoveryService
{
    /// <summary>
    /// The last offer is shared by every instance, so a transient service still answers from the
    /// earlier check until forceCheck or an apply clears it.
    /// </summary>
    private static CloudRecoveryOffer? cachedOffer;

    private readonly IBackupConfigurationStore configurationStore;
    private readonly IBackupConfigurationCloudSync configurationCloudSync;
    private readonly IBackupRunHistoryStore historyStore;
    private readonly IBackupRunHistoryCloudSync historyCloudSync;
    private readonly ICloudRecoveryGate gate;
    private readonly ILogger<CloudRecoveryService> logger;

    public CloudRecoveryService(
        IBackupConfigurationStore configurationStore,
        IBackupConfigurationCloudSync configurationCloudSync,
        IBackupRunHistoryStore historyStore,
        IBackupRunHistoryCloudSync historyCloudSync,
        ICloudRecoveryGate gate,
        ILogger<CloudRecoveryService> logger)
    {
        this.configurationStore = configurationStore;
        this.configurationCloudSync = configurationCloudSync;
        this.historyStore = historyStore;
        this.historyCloudSync = historyCloudSync;
        this.gate = gate;
        this.logger = logger;
    }

    /// <summary>
    /// With no platform target there is nothing to offer. A cloud check that fails counts as no
    /// offer for that part and is logged.
    /// </summary>
    public async Task<CloudRecoveryOffer> GetOfferAsync(bool forceCheck = false, CancellationToken cancellationToken = default)
    {
        if (!forceCheck && cachedOffer is not null)
        {
            return cachedOffer;
        }

        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = FindPlatformTarget(configuration);
        if (target is null)
        {
            cachedOffer = CloudRecoveryOffer.None;
            return cachedOffer;
        }

        var hasSettingsOffer = false;
        if (configuration.Jobs.Count == 0)
        {
            try
            {
                // A snapshot of the platform target alone (saved once the recovery was resolved) may
                // be there, so only one that brings jobs is worth offering.
                hasSettingsOffer = await configurationCloudSync.HasCloudSnapshotAsync(target, cancellationToken).ConfigureAwait(false)
                    && await configurationCloudSync.DownloadSnapshotAsync(target, cancellationToken).ConfigureAwait(false) is { Jobs.Count: > 0 };
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogWarning(ex, "Cloud settings snapshot could not be checked.");
            }
        }

        var hasHistoryOffer = false;
        var localHistory = await historyStore.ListRecentAsync(1, cancellationToken).ConfigureAwait(false);
        if (localHistory.Count == 0)
        {
            try
            {
                hasHistoryOffer = await historyCloudSync.HasCloudCatalogAsync(target, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogWarning(ex, "Cloud history catalog could not be checked.");
            }
        }

        cachedOffer = new CloudRecoveryOffer(hasHistoryOffer, hasSettingsOffer);
        return cachedOffer;
    }

    /// <summary>
    /// Applying nothing is the user's refusal and still opens the gate. Settings replace the local
    /// configuration whole; history adds only the runs missing locally. A failure leaves the gate
    /// closed so the offer can be tried again.
    /// </summary>
    public async Task<BackupServiceCommandResult> ApplyAsync(bool applySettings, bool applyHistory, CancellationToken cancellationToken = default)
    {
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var target = FindPlatformTarget(configuration);
        if (target is null && (applySettings || applyHistory))
        {
            return new BackupServiceCommandResult(
                Accepted: false,
                Message: "Bulut kurtarma için platform depolama hedefi bulunamadı.",
                Status: BackupServiceCommandStatus.Failed);
        }

        var messages = new List<string>();
        try
        {
            if (applySettings)
            {
                var snapshot = await configurationCloudSync.DownloadSnapshotAsync(target!, cancellationToken).ConfigureAwait(false);
                if (snapshot is null)
                {
                    return new BackupServiceCommandResult(
                        Accepted: false,
                        Message: "Bulutta geri yüklenecek ayar yedeği bulunamadı.",
                        Status: BackupServiceCommandStatus.Failed);
                }

                await configurationStore.SaveAsync(snapshot, cancellationToken).ConfigureAwait(false);
                messages.Add("Ayarlar buluttan geri yüklendi.");
            }

            if (applyHistory)
            {
                var items = await historyCloudSync.DownloadCatalogAsync(target, cancellationToken).ConfigureAwait(false);
                var imported = await historyStore.ImportMissingAsync(items, cancellationToken).ConfigureAwait(false);
                messages.Add($"{imported} yedekleme geçmişi kaydı buluttan geri yüklendi.");
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Cloud recovery could not be applied.");
            return new BackupServiceCommandResult(
                Accepted: false,
                Message: "Bulut kurtarma uygulanamadı: " + ex.Message,
                Status: BackupServiceCommandStatus.Failed);
        }

        cachedOffer = null;
        gate.MarkResolved();
        return new BackupServiceCommandResult(
            Accepted: true,
            Message: messages.Count == 0 ? "Bulut kurtarma atlandı." : string.Join(" ", messages),
            Status: BackupServiceCommandStatus.Accepted);
    }

    /// <summary>
    /// The same target the configuration store sends its snapshot to.
    /// </summary>
    private static StorageTargetOptions? FindPlatformTarget(BackupConfiguration configuration)
    {
        var target = configuration.StorageTargets.FirstOrDefault(candidate =>
            candidate.IsPlatformManaged
            && candidate.ObjectKey.UseTenantPartition
            && !string.IsNullOrWhiteSpace(candidate.ObjectKey.TenantId)
            && !string.IsNullOrWhiteSpace(candidate.ObjectKey.SubscriptionId));
        if (target is not null)
        {
            target.Transfer ??= configuration.StorageTargetDefaults.GetTransferDefaults(target.Provider);
        }

        return target;
    }
}

using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// Applies a job's RetentionDays in two steps. Copies older than that are not deleted at once but
/// moved to retention holds that keep them for the provisioned hold period
/// (BackupRetentionHoldDays, 30 days when unset); holds whose period is over are then purged from
/// their targets. The count returned is the copies held plus the copies purged.
/// </summary>
public sealed class BackupRetentionEnforcer : IBackupRetentionEnforcer
{
    private const int DefaultHoldDays = 30;

    private readonly IBackupRunHistoryStore historyStore;
    private readonly IBackupRetentionHoldStore holdStore;
    private readonly IBackupRetentionHoldPurger holdPurger;
    private readonly IProvisioningSettingsReader provisioningSettingsReader;
    private readonly ILogger<BackupRetentionEnforcer> logger;

    public BackupRetentionEnforcer(
        IBackupRunHistoryStore historyStore,
        IBackupRetentionHoldStore holdStore,
        IBackupRetentionHoldPurger holdPurger,
        IProvisioningSettingsReader provisioningSettingsReader,
        ILogger<BackupRetentionEnforcer> logger)
    {
        this.historyStore = historyStore;
        this.holdStore = holdStore;
        this.holdPurger = holdPurger;
        this.provisioningSettingsReader = provisioningSettingsReader;
        this.logger = logger;
    }

    /// <summary>
    /// Only the job's own uploaded copies on the given targets are considered. A restore chain (a
    /// full copy and the incrementals built on it) expires as a whole, when its newest copy does,
    /// and the newest chain of each source on each target is always kept. A RetentionDays of zero
    /// or less holds nothing new.
    /// </summary>
    public async Task<int> EnforceAsync(BackupJobOptions job, IReadOnlyCollection<StorageTargetOptions> targets, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(job);
        ArgumentNullException.ThrowIfNull(targets);

        var now = DateTimeOffset.UtcNow;
        var targetIds = targets.Select(static target => target.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var holds = await holdStore.ListAllAsync(cancellationToken).ConfigureAwait(false);
        var acted = 0;

        if (job.RetentionDays > 0)
        {
            var expired = await FindExpiredCopiesAsync(job, targetIds, holds, now.AddDays(-job.RetentionDays), cancellationToken).ConfigureAwait(false);
            if (expired.Count > 0)
            {
                var holdDays = provisioningSettingsReader.TryReadGeneralSettings()?.BackupRetentionHoldDays ?? DefaultHoldDays;
                var newHolds = expired
                    .Select(row => ToHoldItem(row.Run, row.Target, now, now.AddDays(holdDays)))
                    .ToArray();
                await holdStore.AddAsync(newHolds, cancellationToken).ConfigureAwait(false);
                acted += newHolds.Length;
                holds = await holdStore.ListAllAsync(cancellationToken).ConfigureAwait(false);
            }
        }

        var dueHolds = holds
            .Where(hold => string.Equals(hold.JobId, job.Id, StringComparison.OrdinalIgnoreCase)
                && targetIds.Contains(hold.TargetId)
                && hold.PurgeAfterUtc <= now)
            .ToArray();
        foreach (var hold in dueHolds)
        {
            try
            {
                if (await holdPurger.PurgeAsync(hold.RunId, hold.TargetId, hold.ObjectKey, cancellationToken).ConfigureAwait(false))
                {
                    acted++;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // One copy that cannot be purged does not stop the others; it is tried again next time.
                logger.LogWarning(ex, "Held copy {ObjectKey} could not be purged.", hold.ObjectKey);
            }
        }

        return acted;
    }

    private async Task<IReadOnlyList<(BackupRunHistoryItem Run, BackupTargetHistoryItem Target)>> FindExpiredCopiesAsync(
        BackupJobOptions job,
        IReadOnlySet<string> targetIds,
        IReadOnlyList<BackupRetentionHoldItem> holds,
        DateTimeOffset cutoff,
        CancellationToken cancellationToken)
    {
        var heldKeys = holds
            .Select(static hold => (hold.RunId, hold.TargetId, hold.ObjectKey))
            .ToHashSet();
        var history = await historyStore.ListRecentAsync(int.MaxValue, cancellationToken).ConfigureAwait(false);
        var rows = history
            .Where(run => string.Equals(run.JobId, job.Id, StringComparison.OrdinalIgnoreCase))
            .SelectMany(run => run.TargetResults.Select(target => (Run: run, Target: target)))
            .Where(row => row.Target.Status == BackupTargetStatus.Uploaded
                && !string.IsNullOrWhiteSpace(row.Target.ObjectKey)
                && targetIds.Contains(row.Target.TargetId))
            .ToArray();

        var expired = new List<(BackupRunHistoryItem Run, BackupTargetHistoryItem Target)>();
        foreach (var sourceRows in rows.GroupBy(
                     static row => (TargetId: row.Target.TargetId.ToUpperInvariant(), Source: (row.Target.SourceName ?? row.Run.DatabaseName ?? string.Empty).ToUpperInvariant())))
        {
            // A chain is named by its full copy's run; an incremental names it through ParentRunId.
            var chains = sourceRows
                .GroupBy(static row => (row.Target.ArtifactKind == FileBackupArtifactKind.Incremental && !string.IsNullOrWhiteSpace(row.Target.ParentRunId)
                    ? row.Target.ParentRunId!
                    : row.Run.RunId).ToUpperInvariant())
                .Select(static chain => (Rows: chain.ToArray(), Newest: chain.Max(static row => row.Run.StartedAt)))
                .OrderByDescending(static chain => chain.Newest)
                .Skip(1);
            foreach (var chain in chains)
            {
                if (chain.Newest >= cutoff)
                {
                    continue;
                }

                expired.AddRange(chain.Rows.Where(row => !heldKeys.Contains((row.Run.RunId, row.Target.TargetId, row.Target.ObjectKey!))));
            }
        }

        return expired;
    }

    private static BackupRetentionHoldItem ToHoldItem(BackupRunHistoryItem run, BackupTargetHistoryItem target, DateTimeOffset heldAt, DateTimeOffset purgeAfter)
    {
        return new BackupRetentionHoldItem(
            run.RunId,
            run.JobId ?? string.Empty,
            run.JobName ?? string.Empty,
            target.TargetId,
            target.TargetName,
            target.Provider,
            target.ObjectKey!,
            !string.IsNullOrWhiteSpace(target.SourceName) ? target.SourceName : run.DatabaseName ?? "Bilinmeyen kaynak",
            target.SourceProvider ?? string.Empty,
            target.SizeBytes,
            run.StartedAt,
            run.FinishedAt,
            run.Status,
            target.Status,
            target.Message,
            heldAt,
            purgeAfter,
            target.ArtifactKind,
            target.ParentRunId,
            target.Sha256Checksum);
    }
}

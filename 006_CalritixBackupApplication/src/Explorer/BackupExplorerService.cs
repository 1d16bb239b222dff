/*
 * Serves a backup browser over run history and retention holds: it searches past backup artifacts,
 * lists held ones, rebuilds a full-plus-incremental restore chain, and places or lifts holds.
 * Nothing is cached, so each call reads what it needs from the stores. Each history run fans out
 * into one row per target result, with the row's source name chosen by ResolveSourceName.
 * ToExplorerItem turns such rows into the same item shape that ListHeldAsync builds straight from
 * hold records. Holds are identified by run id, target id and object key.
 */
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Provisioning;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Explorer;

public sealed class BackupExplorerService : IBackupExplorerService
{
    private readonly IBackupRunHistoryStore historyStore;
    private readonly IBackupRetentionHoldStore retentionHoldStore;
    private readonly IProvisioningSettingsReader provisioningSettingsReader;

    public BackupExplorerService(
        IBackupRunHistoryStore historyStore,
        IBackupRetentionHoldStore retentionHoldStore,
        IProvisioningSettingsReader provisioningSettingsReader)
    {
        this.historyStore = historyStore;
        this.retentionHoldStore = retentionHoldStore;
        this.provisioningSettingsReader = provisioningSettingsReader;
    }

    public async Task<IReadOnlyCollection<BackupExplorerItem>> SearchAsync(
        BackupExplorerQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Count limits how many runs are read, not how many items come back, and is raised to at
        // least 1 (Count 0 reads 1 run). Filtering happens after the read, so the result can hold
        // fewer items than Count, or more when a run has several targets.
        var history = await historyStore.ListRecentAsync(Math.Max(query.Count, 1), cancellationToken).ConfigureAwait(false);
        var holds = await retentionHoldStore.ListAllAsync(cancellationToken).ConfigureAwait(false);
        // The set uses default tuple equality, so a hold hides a search row only when run id,
        // target id and object key match exactly, including letter case.
        var heldKeys = holds
            .Select(static item => (item.RunId, item.TargetId, item.ObjectKey))
            .ToHashSet();

        return history
            .Where(item => MatchesRun(item, query))
            .SelectMany(item => item.TargetResults
                .Select(target => (Item: item, Target: target, SourceName: ResolveSourceName(target, item)))
                .Where(row => MatchesTarget(row.Target, row.SourceName, query))
                .Where(row => row.Target.ObjectKey is null
                    || !heldKeys.Contains((row.Item.RunId, row.Target.TargetId, row.Target.ObjectKey)))
                .Select(row => ToExplorerItem(row.Item, row.Target, row.SourceName)))
            .ToArray();
    }

    public async Task<IReadOnlyCollection<BackupExplorerItem>> ListHeldAsync(CancellationToken cancellationToken = default)
    {
        var holds = await retentionHoldStore.ListAllAsync(cancellationToken).ConfigureAwait(false);

        // Newest finished runs come first, and the hold's own PurgeAfterUtc is carried through so
        // the caller can see when the hold ends.
        return holds
            .OrderByDescending(static item => item.RunFinishedAt)
            .Select(static item => new BackupExplorerItem(
                item.RunId,
                item.JobId,
                item.JobName,
                item.SourceName,
                item.SourceProvider,
                item.RunStatus,
                item.StartedAt,
                item.RunFinishedAt,
                item.TargetId,
                item.TargetName,
                item.TargetProvider,
                item.TargetStatus,
                item.ObjectKey,
                item.SizeBytes,
                item.Message,
                item.ArtifactKind,
                item.ParentRunId,
                item.PurgeAfterUtc,
                item.Sha256Checksum))
            .ToArray();
    }

    public async Task<IReadOnlyCollection<BackupExplorerItem>> ResolveRestoreChainAsync(
        BackupRestoreChainQuery query,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);

        // Only an incremental artifact that names its parent run has a chain to rebuild; a full
        // artifact or an orphaned incremental yields an empty list.
        if (query.ArtifactKind != FileBackupArtifactKind.Incremental
            || string.IsNullOrWhiteSpace(query.ParentRunId))
        {
            return Array.Empty<BackupExplorerItem>();
        }

        // int.MaxValue reads the whole history, because the parent full backup can be arbitrarily
        // old.
        var history = await historyStore.ListRecentAsync(int.MaxValue, cancellationToken).ConfigureAwait(false);
        var rows = history
            .SelectMany(run => run.TargetResults
                .Where(target => string.Equals(target.TargetId, query.TargetId, StringComparison.OrdinalIgnoreCase))
                .Select(target => (Run: run, Target: target, SourceName: ResolveSourceName(target, run))))
            .Where(row => string.Equals(row.SourceName, query.SourceName, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        var parent = rows.FirstOrDefault(row =>
            row.Target.ArtifactKind == FileBackupArtifactKind.Full
            && string.Equals(row.Run.RunId, query.ParentRunId, StringComparison.OrdinalIgnoreCase));

        // FirstOrDefault on a value tuple returns a default tuple rather than null, so a missing
        // parent shows up as a null Run field.
        if (parent.Run is null)
        {
            return Array.Empty<BackupExplorerItem>();
        }

        // Later incrementals are left out. For example, with the full at t=1 and incrementals at
        // t=2 and t=3, a query with StartedAt t=2 yields [full, t=2].
        var incrementals = rows
            .Where(row =>
                row.Target.ArtifactKind == FileBackupArtifactKind.Incremental
                && string.Equals(row.Target.ParentRunId, query.ParentRunId, StringComparison.OrdinalIgnoreCase)
                && row.Run.StartedAt <= query.StartedAt)
            .OrderBy(static row => row.Run.StartedAt)
            .ToArray();

        // The full backup always comes first, followed by incrementals from oldest to newest,
        // which is the order they must be applied for a restore.
        return new[] { ToExplorerItem(parent.Run, parent.Target, parent.SourceName) }
            .Concat(incrementals.Select(row => ToExplorerItem(row.Run, row.Target, row.SourceName)))
            .ToArray();
    }

    public async Task<bool> HoldAsync(
        string runId,
        string targetId,
        string objectKey,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(runId);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetId);
        ArgumentException.ThrowIfNullOrWhiteSpace(objectKey);

        var history = await historyStore.ListRecentAsync(int.MaxValue, cancellationToken).ConfigureAwait(false);
        var run = history.FirstOrDefault(item => string.Equals(item.RunId, runId, StringComparison.OrdinalIgnoreCase));
        if (run is null)
            return false;

        // The object key must match as well as the target id, so a stale key from the caller does
        // not hold a different artifact.
        var target = run.TargetResults.FirstOrDefault(result =>
            string.Equals(result.TargetId, targetId, StringComparison.OrdinalIgnoreCase)
            && string.Equals(result.ObjectKey, objectKey, StringComparison.OrdinalIgnoreCase));

        if (target is null || string.IsNullOrWhiteSpace(target.ObjectKey))
            return false;

        var sourceName = ResolveSourceName(target, run);
        // The hold lasts the configured number of days, or 30 when no general settings can be
        // read. For example, holding at time T with 30 days sets the purge time to T + 30 days.
        var holdDays = provisioningSettingsReader.TryReadGeneralSettings()?.BackupRetentionHoldDays ?? 30;
        var heldAt = DateTimeOffset.UtcNow;

        // The hold copies the run and target details, so ListHeldAsync can show it without reading
        // history again.
        await retentionHoldStore.AddAsync(
            [
                new BackupRetentionHoldItem(run.RunId,
                                            run.JobId,
                                            run.JobName,
                                            target.TargetId,
                                            target.TargetName,
                                            target.Provider,
                                            target.ObjectKey,
                                            sourceName,
                                            target.SourceProvider,
                                            target.SizeBytes,
                                            run.StartedAt,
                                            run.FinishedAt,
                                            run.Status,
                                            target.Status,
                                            target.Message,
                                            heldAt,
                                            heldAt.AddDays(holdDays),
                                            target.ArtifactKind,
                                            target.ParentRunId,
                                            target.Sha256Checksum)
            ],
            cancellationToken).ConfigureAwait(false);

        return true;
    }

    public async Task<bool> UnholdAsync(
        string runId,
        string targetId,
        string objectKey,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(runId);
        ArgumentException.ThrowIfNullOrWhiteSpace(targetId);
        ArgumentException.ThrowIfNullOrWhiteSpace(objectKey);

        var holds = await retentionHoldStore.ListAllAsync(cancellationToken).ConfigureAwait(false);
        // The existence check ignores case and returns false without touching the store. Removal
        // then uses the caller's values as given.
        if (!holds.Any(item =>
                string.Equals(item.RunId, runId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(item.TargetId, targetId, StringComparison.OrdinalIgnoreCase)
                && string.Equals(item.ObjectKey, objectKey, StringComparison.OrdinalIgnoreCase)))
        {
            return false;
        }

        await retentionHoldStore.RemoveAsync([(runId, targetId, objectKey)], cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Run-level fields come from the history run and artifact fields come from the target.
    /// PurgeAfterUtc is skipped by the named argument, so it keeps its default because history rows
    /// carry no hold.
    /// </summary>
    private static BackupExplorerItem ToExplorerItem(
        BackupRunHistoryItem item,
        BackupTargetHistoryItem target,
        string sourceName) =>
        new(
            item.RunId,
            item.JobId,
            item.JobName,
            sourceName,
            target.SourceProvider,
            item.Status,
            item.StartedAt,
            item.FinishedAt,
            target.TargetId,
            target.TargetName,
            target.Provider,
            target.Status,
            target.ObjectKey,
            target.SizeBytes,
            target.Message,
            target.ArtifactKind,
            target.ParentRunId,
            Sha256Checksum: target.Sha256Checksum);

    /// <summary>
    /// A blank target source name falls back to the run's database name, then to a fixed label, so
    /// the result is never null for filtering and comparison.
    /// </summary>
    private static string ResolveSourceName(BackupTargetHistoryItem target, BackupRunHistoryItem item)
        => !string.IsNullOrWhiteSpace(target.SourceName) ? target.SourceName : item.DatabaseName ?? "Bilinmeyen kaynak";

    /// <summary>
    /// Each filter applies only when set, and both start-time bounds are inclusive.
    /// </summary>
    private static bool MatchesRun(BackupRunHistoryItem item, BackupExplorerQuery query)
    {
        if (!string.IsNullOrWhiteSpace(query.JobId)
            && !string.Equals(item.JobId, query.JobId, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (query.RunStatus is not null && item.Status != query.RunStatus)
            return false;

        if (query.StartedAfter is not null && item.StartedAt < query.StartedAfter.Value)
            return false;

        if (query.StartedBefore is not null && item.StartedAt > query.StartedBefore.Value)
            return false;

        return true;
    }

    private static bool MatchesTarget(BackupTargetHistoryItem target, string sourceName, BackupExplorerQuery query)
    {
        if (query.StorageProvider is not null && target.Provider != query.StorageProvider)
            return false;

        // The source filter is a case-insensitive substring match against the resolved name.
        if (!string.IsNullOrWhiteSpace(query.SourceName)
            && !sourceName.Contains(query.SourceName, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        return true;
    }
}

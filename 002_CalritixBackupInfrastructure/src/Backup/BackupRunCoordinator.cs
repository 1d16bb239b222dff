/*
 * Loads the configuration once and looks up the job, takes a slot from the concurrency guard, then
 * fixes a run id through PrepareCheckpointAsync and registers it for cancellation before
 * RunRegisteredAsync does the work. Nested finally blocks release these in reverse order: the
 * cancellation entry first, then the concurrency slot. RunRegisteredAsync builds the run request
 * from the same configuration snapshot and feeds a RunProgress into the orchestrator, which writes
 * live snapshots to the status store. After the orchestrator returns or throws, it records
 * history, sends the notice and applies retention with CancellationToken.None, then clears the
 * current run from the status store.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Scheduling;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// Runs one configured job: admits it under the job's concurrency limit, makes the run cancellable
/// by its id, shows it in the service status, hands it to the orchestrator, and afterwards records
/// the history, sends the completion notice and applies the job's retention.
/// </summary>
public sealed class BackupRunCoordinator : IBackupRunCoordinator
{
    private readonly IBackupConfigurationStore configurationStore;
    private readonly IBackupOrchestrator orchestrator;
    private readonly IBackupJobConcurrencyGuard concurrencyGuard;
    private readonly IBackupRunCancellationRegistry cancellationRegistry;
    private readonly IBackupServiceStatusStore statusStore;
    private readonly IResumableRunStateStore resumableRunStateStore;
    private readonly IBackupRunHistoryStore historyStore;
    private readonly IBackupNotificationService notificationService;
    private readonly IBackupRetentionEnforcer retentionEnforcer;
    /// <summary>
    /// WorkingDirectoryPath is passed to the orchestrator and also serves as the parent folder of
    /// each fresh run's working folder.
    /// </summary>
    private readonly BackupRunCoordinatorOptions options;
    private readonly ILogger<BackupRunCoordinator> logger;

    public BackupRunCoordinator(
        IBackupConfigurationStore configurationStore,
        IBackupOrchestrator orchestrator,
        IBackupJobConcurrencyGuard concurrencyGuard,
        IBackupRunCancellationRegistry cancellationRegistry,
        IBackupServiceStatusStore statusStore,
        IResumableRunStateStore resumableRunStateStore,
        IBackupRunHistoryStore historyStore,
        IBackupNotificationService notificationService,
        IBackupRetentionEnforcer retentionEnforcer,
        IOptions<BackupRunCoordinatorOptions> options,
        ILogger<BackupRunCoordinator> logger)
    {
        this.configurationStore = configurationStore;
        this.orchestrator = orchestrator;
        this.concurrencyGuard = concurrencyGuard;
        this.cancellationRegistry = cancellationRegistry;
        this.statusStore = statusStore;
        this.resumableRunStateStore = resumableRunStateStore;
        this.historyStore = historyStore;
        this.notificationService = notificationService;
        this.retentionEnforcer = retentionEnforcer;
        // IOptions.Value is read once here, so this instance keeps the options it was built with.
        this.options = options.Value;
        this.logger = logger;
    }

    /// <summary>
    /// An unknown or disabled job, or one already at its concurrent-run limit, is not run: the
    /// result says why and nothing is recorded. A run that starts always ends in the history, even
    /// when it fails or is cancelled. Without ResumeIfAvailable an earlier checkpoint of the job is
    /// dropped and the run starts over.
    /// </summary>
    public async Task<BackupRunResult> RunJobAsync(BackupJobRunRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // This single snapshot is used for the whole run, including the completion notice, so
        // configuration edits made during a run do not affect it.
        var configuration = await configurationStore.LoadAsync(cancellationToken).ConfigureAwait(false);
        var job = configuration.Jobs.FirstOrDefault(candidate =>
            string.Equals(candidate.Id, request.JobId, StringComparison.OrdinalIgnoreCase));
        if (job is null)
        {
            // NotRun gives a new random id and Failed status; no checkpoint, history or status
            // entry is touched on these early returns.
            return NotRun("Çalıştırılacak yedekleme işi bulunamadı.");
        }

        if (!job.IsEnabled)
        {
            return NotRun("Yedekleme işi pasif.");
        }

        // The try that calls Exit starts only after TryEnter succeeds, so a rejected call never
        // releases a slot it did not take.
        if (!concurrencyGuard.TryEnter(job.Id, job.MaxConcurrentRuns))
        {
            logger.LogWarning("Backup job {JobName} was not started: it is already running.", job.Name);
            return NotRun("Yedekleme işi zaten çalışıyor; eşzamanlı çalıştırma sınırına ulaşıldı.");
        }

        try
        {
            // The checkpoint must come first, because its RunId is the key under which the run is
            // registered for cancellation.
            var checkpoint = await PrepareCheckpointAsync(job, request.ResumeIfAvailable, cancellationToken).ConfigureAwait(false);
            // The orchestrator sees the token returned by Register, not the caller's token, so
            // cancelling by run id reaches the running work.
            var runToken = cancellationRegistry.Register(checkpoint.RunId, cancellationToken);
            try
            {
                return await RunRegisteredAsync(configuration, job, checkpoint, request, runToken).ConfigureAwait(false);
            }
            finally
            {
                cancellationRegistry.Unregister(checkpoint.RunId);
            }
        }
        finally
        {
            concurrencyGuard.Exit(job.Id);
        }
    }

    private async Task<BackupRunResult> RunRegisteredAsync(
        BackupConfiguration configuration,
        BackupJobOptions job,
        ResumableRunState checkpoint,
        BackupJobRunRequest request,
        CancellationToken runToken)
    {
        // Only enabled targets that the job names, matched case-insensitively, are used; the same
        // array is later handed to retention, so disabled targets are never pruned by this run.
        var targets = configuration.StorageTargets
            .Where(target => target.IsEnabled && job.StorageTargetIds.Contains(target.Id, StringComparer.OrdinalIgnoreCase))
            .ToArray();
        foreach (var target in targets)
        {
            // This fills Transfer on the loaded target object only when it is null; an explicit
            // per-target setting is kept.
            target.Transfer ??= configuration.StorageTargetDefaults.GetTransferDefaults(target.Provider);
        }

        // Sources are filtered the same way as targets. An empty password is passed as null, and
        // the job's RansomwareProtection overrides the configuration-wide one only when it is set.
        var runRequest = new BackupRunRequest(
            configuration.DatabaseSources
                .Where(source => source.IsEnabled && job.DatabaseSourceIds.Contains(source.Id, StringComparer.OrdinalIgnoreCase))
                .ToArray(),
            targets,
            options.WorkingDirectoryPath,
            FileSystemSources: configuration.FileSystemSources
                .Where(source => source.IsEnabled && job.FileSystemSourceIds.Contains(source.Id, StringComparer.OrdinalIgnoreCase))
                .ToArray(),
            EncryptionPassword: string.IsNullOrEmpty(configuration.Encryption.Password) ? null : configuration.Encryption.Password,
            EncryptionFormat: configuration.Encryption.Format,
            RansomwareProtection: job.RansomwareProtection ?? configuration.RansomwareProtection,
            JobId: job.Id,
            JobName: job.Name,
            ResumeFrom: checkpoint,
            FileBackupMode: job.FileBackupMode,
            FullBackupIntervalRuns: job.FullBackupIntervalRuns);

        // RequestedBy is appended after a comma only when it has text, so a scheduled run without
        // a requester logs just the trigger.
        logger.LogInformation(
            "Backup job {JobName} started as run {RunId} ({Trigger}{RequestedBy}).",
            job.Name,
            checkpoint.RunId,
            request.IsManualRun ? "elle" : "zamanlanmış",
            string.IsNullOrWhiteSpace(request.RequestedBy) ? string.Empty : ", " + request.RequestedBy);
        var progress = new RunProgress(statusStore, checkpoint.RunId, job, checkpoint.StartedAt);
        // Start publishes the initial Preparing snapshot, with no overall percentage, before the
        // orchestrator reports anything.
        progress.Start();

        BackupRunResult result;
        try
        {
            result = await orchestrator.RunAsync(runRequest, progress, runToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // This catch also receives cancellation exceptions. The status becomes Cancelled when
            // the run token was cancelled and Failed otherwise, with empty item lists and the
            // start time taken from the checkpoint.
            logger.LogError(ex, "Backup job {JobName} failed.", job.Name);
            result = new BackupRunResult(
                checkpoint.RunId,
                runToken.IsCancellationRequested ? BackupRunStatus.Cancelled : BackupRunStatus.Failed,
                checkpoint.StartedAt,
                DateTimeOffset.UtcNow,
                [],
                [],
                runToken.IsCancellationRequested ? "Yedekleme iptal edildi." : "Yedekleme başarısız: " + ex.Message);
        }

        // The follow-up work runs even after a cancel, so the cancelled run is still recorded.
        var hasCheckpoint = result.Status != BackupRunStatus.Succeeded
            && await resumableRunStateStore.FindAsync(job.Id, CancellationToken.None).ConfigureAwait(false) is not null;
        // The checkpoint lookup above only runs for runs that did not succeed, so a successful run
        // is always recorded without one. Only IO and access errors are caught when appending
        // history.
        try
        {
            await historyStore.AppendAsync(result.ToHistoryItem(job.Id, job.Name, hasCheckpoint), CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.LogError(ex, "History of run {RunId} could not be written.", result.RunId);
        }

        try
        {
            // Any failure to send the notice is logged as a warning and does not change the
            // returned result.
            await notificationService.NotifyBackupCompletedAsync(configuration, result, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Completion notice of run {RunId} could not be sent.", result.RunId);
        }

        // Failed and cancelled runs skip retention, so old copies stay in place when no new copy
        // was uploaded.
        if (result.Status is BackupRunStatus.Succeeded or BackupRunStatus.PartiallySucceeded)
        {
            try
            {
                await retentionEnforcer.EnforceAsync(job, targets, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex, "Retention of job {JobName} could not be applied.", job.Name);
            }
        }

        // Only Failed puts the service into Error; Cancelled and PartiallySucceeded leave it Idle,
        // with the run's message shown either way.
        statusStore.ClearCurrentRun(
            result.Status == BackupRunStatus.Failed ? BackupServiceState.Error : BackupServiceState.Idle,
            result.Message);
        return result;
    }

    /// <summary>
    /// Returns the checkpoint to resume, or a fresh one that fixes the new run's id, start time and
    /// working folder before the orchestrator starts, so the run can be cancelled by that id.
    /// </summary>
    private async Task<ResumableRunState> PrepareCheckpointAsync(BackupJobOptions job, bool resumeIfAvailable, CancellationToken cancellationToken)
    {
        // Checkpoints are keyed by job id, so each job has at most one resumable run.
        var existing = await resumableRunStateStore.FindAsync(job.Id, cancellationToken).ConfigureAwait(false);
        if (existing is not null && resumeIfAvailable)
        {
            logger.LogInformation("Backup job {JobName} resumes run {RunId}.", job.Name, existing.RunId);
            return existing;
        }

        // A checkpoint that is not resumed is deleted from the store before its folder is removed;
        // failing to remove the folder is only logged.
        if (existing is not null)
        {
            await resumableRunStateStore.DeleteAsync(job.Id, cancellationToken).ConfigureAwait(false);
            TryDeleteDirectory(existing.WorkingDirectoryPath);
        }

        // Format "N" yields 32 hex digits without hyphens, so the same id also names the run's
        // folder, for example WorkingDirectoryPath/3f2a…c9.
        var runId = Guid.NewGuid().ToString("N");
        var now = DateTimeOffset.UtcNow;
        // The same now value is used as the start time and as the final argument.
        return new ResumableRunState(runId, job.Id, job.Name, now, Path.Combine(options.WorkingDirectoryPath, runId), [], [], now);
    }

    private void TryDeleteDirectory(string directoryPath)
    {
        try
        {
            // A blank or already missing path is skipped without error.
            if (!string.IsNullOrWhiteSpace(directoryPath) && Directory.Exists(directoryPath))
            {
                Directory.Delete(directoryPath, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "Working folder {WorkingDirectoryPath} of an earlier run could not be removed.", directoryPath);
        }
    }

    private static BackupRunResult NotRun(string message)
    {
        var now = DateTimeOffset.UtcNow;
        // Start and finish are the same instant because nothing ran.
        return new BackupRunResult(Guid.NewGuid().ToString("N"), BackupRunStatus.Failed, now, now, [], [], message);
    }

    /// <summary>
    /// Turns the orchestrator's per-item progress into the service status snapshot the desktop
    /// polls: one row per source and target, and an overall percentage in which a finished item
    /// counts whole and an uploading one by its fraction.
    /// </summary>
    private sealed class RunProgress(IBackupServiceStatusStore statusStore, string runId, BackupJobOptions job, DateTimeOffset startedAt)
        : IProgress<BackupUploadProgress>
    {
        /// <summary>
        /// Start and Report both take this lock, so a row update, the phase and message change, and
        /// the publish happen as one step.
        /// </summary>
        private readonly object sync = new();
        private readonly List<BackupRunItemProgress> items = [];
        private BackupRunPhase phase = BackupRunPhase.Preparing;
        private string message = "Yedekleme hazırlanıyor.";

        public void Start()
        {
            lock (sync)
            {
                Publish();
            }
        }

        public void Report(BackupUploadProgress value)
        {
            lock (sync)
            {
                // The fraction is clamped to 0..1 and scaled: 0.42 becomes 42, 1.3 becomes 100,
                // and a missing fraction stays null.
                var percent = value.FractionComplete is { } fraction ? Math.Clamp(fraction, 0d, 1d) * 100d : (double?)null;
                var item = new BackupRunItemProgress(value.SourceName, value.TargetName, value.Status, percent, value.Message);
                // Rows are keyed by exact source and target name; a newer report replaces its row
                // in place, so the row order follows the first report of each pair.
                var index = items.FindIndex(existing => existing.SourceName == value.SourceName && existing.TargetName == value.TargetName);
                if (index >= 0)
                {
                    items[index] = item;
                }
                else
                {
                    items.Add(item);
                }

                // SourceType is compared case-sensitively with "FileSystem"; statuses not listed
                // here leave the previous phase unchanged.
                phase = value.Status switch
                {
                    BackupRunItemStatus.BackingUp when value.SourceType == "FileSystem" => BackupRunPhase.Compressing,
                    BackupRunItemStatus.BackingUp => BackupRunPhase.DatabaseBackup,
                    BackupRunItemStatus.Uploading => BackupRunPhase.Uploading,
                    BackupRunItemStatus.RetryWaiting => BackupRunPhase.RetryWaiting,
                    _ => phase
                };
                // Without a message, the text falls back to the source and target names joined by
                // an arrow.
                message = value.Message ?? $"{value.SourceName} → {value.TargetName}";
                Publish();
            }
        }

        private void Publish()
        {
            // Example: rows Succeeded, Uploading at 50 and BackingUp give (100 + 50 + 0) / 3 = 50.
            // An Uploading row with no percentage counts as 0.
            double? overall = items.Count == 0
                ? null
                : items.Average(static item => item.Status switch
                {
                    BackupRunItemStatus.Succeeded or BackupRunItemStatus.Failed or BackupRunItemStatus.Skipped => 100d,
                    BackupRunItemStatus.Uploading => item.ProgressPercent ?? 0d,
                    _ => 0d
                });
            // ToArray copies the rows, so the published snapshot does not change with later
            // reports.
            statusStore.SetCurrentRun(new BackupRunSnapshot(runId, job.Id, job.Name, phase, startedAt, overall, message, items.ToArray()));
        }
    }
}

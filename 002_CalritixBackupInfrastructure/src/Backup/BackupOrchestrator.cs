/*
 * RunAsync drives each run through a private RunContext that every helper fills: database sources
 * first, then file sources, each built into artifacts in the working folder, then every artifact
 * uploaded to every target in turn. Failures inside a source or an upload are caught where they
 * happen and recorded as failed target results and source errors, which DecideStatus and
 * BuildMessage later turn into the run's status and message. With a job id, a checkpoint goes to
 * the resumable state store after building and after each target upload, and is deleted together
 * with the working folder once nothing is left to resume.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// Runs one backup: scans the file sources for ransomware, backs up every database and file source
/// into the run's working folder, and uploads each artifact to each target with the target's
/// retries. One failing source or target does not stop the others; the run is then partly
/// successful. When the request names a job, progress is checkpointed after every step so an
/// interrupted run can be resumed from the same artifacts, skipping uploads already done.
/// </summary>
public sealed class BackupOrchestrator : IBackupOrchestrator
{
    /// <summary>
    /// Provider label for file sources in progress and results; on resume it tells file artifacts
    /// apart from database ones.
    /// </summary>
    private const string FileSystemSourceProvider = "FileSystem";

    private readonly IDatabaseProviderResolver databaseProviderResolver;
    private readonly IFileSystemBackupArtifactBuilder fileSystemArtifactBuilder;
    private readonly IFileBackupManifestStore manifestStore;
    private readonly IRansomwareScanner ransomwareScanner;
    private readonly IStorageProviderResolver storageProviderResolver;
    private readonly IBackupObjectKeyFormatter objectKeyFormatter;
    private readonly IResumableRunStateStore resumableRunStateStore;
    private readonly ILogger<BackupOrchestrator> logger;

    public BackupOrchestrator(
        IDatabaseProviderResolver databaseProviderResolver,
        IFileSystemBackupArtifactBuilder fileSystemArtifactBuilder,
        IFileBackupManifestStore manifestStore,
        IRansomwareScanner ransomwareScanner,
        IStorageProviderResolver storageProviderResolver,
        IBackupObjectKeyFormatter objectKeyFormatter,
        IResumableRunStateStore resumableRunStateStore,
        ILogger<BackupOrchestrator> logger)
    {
        this.databaseProviderResolver = databaseProviderResolver;
        this.fileSystemArtifactBuilder = fileSystemArtifactBuilder;
        this.manifestStore = manifestStore;
        this.ransomwareScanner = ransomwareScanner;
        this.storageProviderResolver = storageProviderResolver;
        this.objectKeyFormatter = objectKeyFormatter;
        this.resumableRunStateStore = resumableRunStateStore;
        this.logger = logger;
    }

    /// <summary>
    /// The run id, start time and working folder come from ResumeFrom when it is given; otherwise
    /// a new id and a folder named after it under WorkingDirectoryPath. A ResumeFrom without
    /// artifacts, or whose artifacts are gone from disk, builds everything again under its run id.
    /// Cancellation ends the run as Cancelled rather than throwing. A ransomware finding stops the
    /// run before anything is backed up.
    /// </summary>
    public async Task<BackupRunResult> RunAsync(
        BackupRunRequest request,
        IProgress<BackupUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var resume = request.ResumeFrom;
        var runId = resume?.RunId ?? Guid.NewGuid().ToString("N");
        var run = new RunContext(
            runId,
            resume?.StartedAt ?? DateTimeOffset.UtcNow,
            string.IsNullOrWhiteSpace(resume?.WorkingDirectoryPath)
                ? Path.Combine(request.WorkingDirectoryPath, runId)
                : resume.WorkingDirectoryPath,
            request,
            progress);

        // A null file source list is treated as empty.
        var fileSources = request.FileSystemSources ?? Array.Empty<FileSystemSourceOptions>();
        var cancelled = false;

        try
        {
            Directory.CreateDirectory(run.WorkingDirectoryPath);
            // Every source is first shown as Waiting on every target, before scanning or building
            // starts.
            ReportAll(run, fileSources, BackupRunItemStatus.Waiting, null);

            // Resuming needs at least one artifact and every artifact file still on disk; if even
            // one is gone, everything is scanned and built again under the same run id.
            var canResumeArtifacts = resume is { Artifacts.Count: > 0 } && resume.Artifacts.All(static artifact => File.Exists(artifact.FilePath));
            if (canResumeArtifacts)
            {
                // Upload records come back too, so UploadArtifactAsync can skip targets that
                // already succeeded.
                run.Artifacts.AddRange(resume!.Artifacts);
                run.Uploads.AddRange(resume.TargetUploads);
                // Database results are rebuilt from the non-file artifacts, so the result lists
                // database copies as a fresh run would.
                run.DatabaseBackups.AddRange(resume.Artifacts
                    .Where(static artifact => !string.Equals(artifact.SourceProvider, FileSystemSourceProvider, StringComparison.OrdinalIgnoreCase))
                    .Select(static artifact => new DatabaseBackupResult(artifact.FilePath, artifact.SizeBytes, artifact.CreatedAt, artifact.SourceProvider, artifact.SourceDisplayName, artifact.Sha256Checksum)));
            }
            else
            {
                var suspicion = await ScanForRansomwareAsync(run, fileSources, cancellationToken).ConfigureAwait(false);
                if (suspicion.Count > 0)
                {
                    ReportAll(run, fileSources, BackupRunItemStatus.Skipped, "Ransomware şüphesi");
                    // Nothing was built, so the checkpoint and working folder are removed;
                    // CancellationToken.None keeps this cleanup from being cancelled.
                    await DiscardCheckpointAsync(run, CancellationToken.None).ConfigureAwait(false);
                    return new BackupRunResult(
                        run.RunId,
                        BackupRunStatus.Failed,
                        run.StartedAt,
                        DateTimeOffset.UtcNow,
                        run.DatabaseBackups,
                        run.TargetResults,
                        "Ransomware şüphesi nedeniyle yedekleme durduruldu: " + string.Join(" ", suspicion),
                        run.Artifacts,
                        IsSuspicious: true,
                        SuspiciousReasons: suspicion);
                }

                // Sources run one after another; each helper catches its own failures, so one bad
                // source does not stop the rest.
                foreach (var source in request.Sources)
                {
                    await BackupDatabaseSourceAsync(run, source, cancellationToken).ConfigureAwait(false);
                }

                foreach (var source in fileSources)
                {
                    await BackupFileSourceAsync(run, source, cancellationToken).ConfigureAwait(false);
                }

                // Saved after every artifact is built and before any upload, so an interrupted run
                // can upload the same files without rebuilding.
                await SaveCheckpointAsync(run, cancellationToken).ConfigureAwait(false);
            }

            foreach (var artifact in run.Artifacts)
            {
                await UploadArtifactAsync(run, artifact, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            cancelled = true;
        }

        var status = cancelled ? BackupRunStatus.Cancelled : DecideStatus(run);
        // Kept only when a job id exists, artifacts exist and the run did not fully succeed; for
        // example, a cancelled job run halfway through uploads keeps its folder and checkpoint for
        // resuming.
        if (status == BackupRunStatus.Succeeded || string.IsNullOrWhiteSpace(request.JobId) || run.Artifacts.Count == 0)
        {
            // Nothing is left to resume: the checkpoint and the local artifacts go.
            await DiscardCheckpointAsync(run, CancellationToken.None).ConfigureAwait(false);
        }

        return new BackupRunResult(
            run.RunId,
            status,
            run.StartedAt,
            DateTimeOffset.UtcNow,
            run.DatabaseBackups,
            run.TargetResults,
            BuildMessage(run, status),
            run.Artifacts);
    }

    private async Task<List<string>> ScanForRansomwareAsync(RunContext run, IReadOnlyCollection<FileSystemSourceOptions> fileSources, CancellationToken cancellationToken)
    {
        var reasons = new List<string>();
        // Without protection settings no scan runs and the empty list lets the run go on.
        if (run.Request.RansomwareProtection is not { } protection)
        {
            return reasons;
        }

        foreach (var source in fileSources)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ReportSource(run, source.Name, FileSystemSourceProvider, BackupRunItemStatus.BackingUp, "Ransomware taraması yapılıyor.");
            var scan = await ransomwareScanner.ScanAsync(source, protection, cancellationToken).ConfigureAwait(false);
            if (scan.IsSuspicious)
            {
                // Each reason is prefixed with its source name, e.g. "Docs: reason", for the
                // failure message.
                reasons.AddRange(scan.Reasons.Select(reason => $"{source.Name}: {reason}"));
            }
        }

        return reasons;
    }

    private async Task BackupDatabaseSourceAsync(RunContext run, DatabaseSourceOptions source, CancellationToken cancellationToken)
    {
        ReportSource(run, source.Name, source.Provider.ToString(), BackupRunItemStatus.BackingUp, "Veritabanı yedekleniyor.");
        try
        {
            var provider = databaseProviderResolver.Resolve(source.Provider);
            // One provider call can return several results, and each becomes its own artifact
            // carrying the provider's checksum.
            var results = await provider.BackupAsync(
                new DatabaseBackupRequest(
                    source,
                    run.WorkingDirectoryPath,
                    CompressNativeBackup: run.Request.CompressNativeBackup,
                    EncryptionPassword: run.Request.EncryptionPassword,
                    EncryptionFormat: run.Request.EncryptionFormat),
                cancellationToken).ConfigureAwait(false);
            foreach (var result in results)
            {
                run.DatabaseBackups.Add(result);
                run.Artifacts.Add(new BackupArtifact(
                    result.FilePath,
                    Path.GetFileName(result.FilePath),
                    result.SizeBytes,
                    result.CreatedAt,
                    result.DatabaseName,
                    result.Provider,
                    Sha256Checksum: result.Sha256Checksum));
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            logger.LogError(ex, "Database source {SourceName} could not be backed up.", source.Name);
            RecordSourceFailure(run, source.Name, source.Provider.ToString(), ex.Message);
        }
    }

    private async Task BackupFileSourceAsync(RunContext run, FileSystemSourceOptions source, CancellationToken cancellationToken)
    {
        ReportSource(run, source.Name, FileSystemSourceProvider, BackupRunItemStatus.BackingUp, "Dosyalar arşivleniyor.");
        try
        {
            var request = run.Request;
            // A blank job id means no manifest chain: the build is keyed by the run id, no earlier
            // manifest is read and the updated one is not kept.
            var manifestJobId = string.IsNullOrWhiteSpace(request.JobId) ? null : request.JobId;
            var build = await fileSystemArtifactBuilder.BuildAsync(
                new FileSystemBackupBuildRequest(
                    source,
                    run.WorkingDirectoryPath,
                    manifestJobId ?? run.RunId,
                    run.RunId,
                    request.FileBackupMode,
                    request.FullBackupIntervalRuns,
                    manifestJobId is null ? null : manifestStore.TryRead(manifestJobId, source.Id),
                    request.EncryptionPassword,
                    request.EncryptionFormat),
                cancellationToken).ConfigureAwait(false);
            // The checksum is taken from the finished file so it matches what is uploaded.
            var checksum = await Sha256FileHasher.ComputeHashAsync(build.Artifact.FilePath, cancellationToken).ConfigureAwait(false);
            var artifact = build.Artifact with { Sha256Checksum = checksum };
            run.Artifacts.Add(artifact);
            if (manifestJobId is not null)
            {
                // The new manifest waits, keyed by artifact path, until every target has taken
                // this artifact.
                run.PendingManifests[artifact.FilePath] = build.UpdatedManifest;
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            logger.LogError(ex, "File source {SourceName} could not be backed up.", source.Name);
            RecordSourceFailure(run, source.Name, FileSystemSourceProvider, ex.Message);
        }
    }

    /// <summary>
    /// The file manifest of a differential chain moves on only when every target took the
    /// artifact; otherwise the next run still compares against the last manifest every target has.
    /// </summary>
    private async Task UploadArtifactAsync(RunContext run, BackupArtifact artifact, CancellationToken cancellationToken)
    {
        var allSucceeded = true;
        foreach (var target in run.Request.Targets)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // A target counts as done when an earlier successful record has the same artifact file
            // name and the same target id, the id compared case-insensitively.
            var done = run.Uploads.FirstOrDefault(upload => upload.Succeeded
                && string.Equals(upload.ArtifactFileName, artifact.FileName, StringComparison.Ordinal)
                && string.Equals(upload.TargetId, target.Id, StringComparison.OrdinalIgnoreCase));
            if (done is not null)
            {
                run.TargetResults.Add(ToTargetResult(target, artifact, BackupTargetStatus.Uploaded, "Önceki denemede yüklenmişti.", done.ObjectKey, artifact.SizeBytes));
                Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Succeeded, 1d);
                continue;
            }

            var result = await UploadWithRetriesAsync(run, artifact, target, cancellationToken).ConfigureAwait(false);
            // Skipped targets leave this true, so a resumed artifact whose remaining targets
            // succeed still moves the manifest on; with no targets it also stays true.
            allSucceeded &= result.Status == BackupTargetStatus.Uploaded;
            run.TargetResults.Add(result);
            // Removing first keeps one record per artifact and target, so a retried upload
            // replaces the earlier failed record.
            run.Uploads.RemoveAll(upload => string.Equals(upload.ArtifactFileName, artifact.FileName, StringComparison.Ordinal)
                && string.Equals(upload.TargetId, target.Id, StringComparison.OrdinalIgnoreCase));
            run.Uploads.Add(new ResumableTargetUploadState(artifact.FileName, target.Id, target.Name, result.ObjectKey ?? string.Empty, result.Status == BackupTargetStatus.Uploaded));
            // Checkpointing after each target means an interrupted run resumes at the next target
            // rather than the next artifact.
            await SaveCheckpointAsync(run, cancellationToken).ConfigureAwait(false);
        }

        if (allSucceeded && run.PendingManifests.TryGetValue(artifact.FilePath, out var manifest))
        {
            manifestStore.Save(manifest);
        }
    }

    /// <summary>
    /// Tries once plus the target's RetryCount, waiting RetryDelaySeconds between attempts. A
    /// provider that throws counts as a failed attempt.
    /// </summary>
    private async Task<BackupTargetResult> UploadWithRetriesAsync(RunContext run, BackupArtifact artifact, StorageTargetOptions target, CancellationToken cancellationToken)
    {
        // A missing local file fails at once, without retries.
        if (!File.Exists(artifact.FilePath))
        {
            var missing = "Yedek dosyası yerelde bulunamadı: " + artifact.FilePath;
            Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Failed, null, message: missing);
            return ToTargetResult(target, artifact, BackupTargetStatus.Failed, missing, null, null);
        }

        string objectKey;
        IStorageProvider provider;
        try
        {
            objectKey = objectKeyFormatter.Format(new BackupObjectKeyContext(run.RunId, run.StartedAt, run.Request.JobName ?? string.Empty, artifact, target));
            if (!string.IsNullOrWhiteSpace(run.Request.ObjectKeyPrefix))
            {
                // Whitespace and then slashes are trimmed, so a prefix of " /backups/ " gives
                // "backups/" followed by the formatted key.
                objectKey = run.Request.ObjectKeyPrefix.Trim().Trim('/') + "/" + objectKey;
            }

            provider = storageProviderResolver.Resolve(target.Provider);
        }
        catch (Exception ex) when (ex is InvalidOperationException or KeyNotFoundException or NotSupportedException)
        {
            Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Failed, null, message: ex.Message);
            return ToTargetResult(target, artifact, BackupTargetStatus.Failed, ex.Message, null, null);
        }

        var transfer = target.Transfer ?? new TransferOptions();
        // A negative retry count counts as zero; with RetryCount 2 the loop makes three attempts,
        // numbered 0, 1 and 2.
        var retries = Math.Max(0, transfer.RetryCount);
        var itemProgress = new SynchronousProgress<double>(fraction =>
            Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Uploading, fraction));
        var message = string.Empty;
        for (var attempt = 0; ; attempt++)
        {
            // Each attempt reports progress from zero again.
            Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Uploading, 0d);
            StorageOperationResult result;
            try
            {
                result = await provider.UploadAsync(
                    new StorageUploadRequest(target, artifact.FilePath, objectKey, Overwrite: true, Progress: itemProgress),
                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                result = StorageOperationResult.Failure(ex.Message, objectKey);
            }

            if (result.Succeeded)
            {
                Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Succeeded, 1d);
                // A blank message, object key or size from the provider falls back to "Yüklendi.",
                // the formatted key and the artifact's size.
                return ToTargetResult(
                    target,
                    artifact,
                    BackupTargetStatus.Uploaded,
                    string.IsNullOrWhiteSpace(result.Message) ? "Yüklendi." : result.Message,
                    string.IsNullOrWhiteSpace(result.ObjectKey) ? objectKey : result.ObjectKey,
                    result.SizeBytes ?? artifact.SizeBytes);
            }

            message = result.Message;
            // After the last attempt the loop ends without another wait.
            if (attempt >= retries)
            {
                break;
            }

            logger.LogWarning("Upload of {FileName} to {TargetName} failed (attempt {Attempt}): {Message}", artifact.FileName, target.Name, attempt + 1, message);
            // The attempt number is 1-based and the maximum shown is the retry count, not the
            // total number of tries.
            Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.RetryWaiting, null, attempt + 1, retries, message);
            // Cancellation during the wait throws, and RunAsync turns it into a Cancelled run.
            await Task.Delay(TimeSpan.FromSeconds(Math.Max(0, transfer.RetryDelaySeconds)), cancellationToken).ConfigureAwait(false);
        }

        Report(run, artifact.SourceDisplayName, artifact.SourceProvider, target.Name, BackupRunItemStatus.Failed, null, message: message);
        // The failed result keeps the intended object key but has no size.
        return ToTargetResult(target, artifact, BackupTargetStatus.Failed, message, objectKey, null);
    }

    private static BackupTargetResult ToTargetResult(
        StorageTargetOptions target,
        BackupArtifact artifact,
        BackupTargetStatus status,
        string message,
        string? objectKey,
        long? sizeBytes)
    {
        // Artifact kind, parent run id and checksum pass into every target result so the history
        // can rebuild incremental chains.
        return new BackupTargetResult(
            target.Id,
            target.Name,
            target.Provider,
            status,
            message,
            objectKey,
            sizeBytes,
            artifact.SourceDisplayName,
            artifact.SourceProvider,
            artifact.ArtifactKind,
            artifact.ParentRunId,
            artifact.Sha256Checksum);
    }

    /// <summary>
    /// A source that produced nothing still gets one failed result per target, so the history
    /// shows which source failed and why.
    /// </summary>
    private static void RecordSourceFailure(RunContext run, string sourceName, string sourceProvider, string message)
    {
        // BuildMessage matches this exact "name: message" text to avoid listing the same failure
        // twice.
        run.SourceErrors.Add($"{sourceName}: {message}");
        foreach (var target in run.Request.Targets)
        {
            run.TargetResults.Add(new BackupTargetResult(
                target.Id,
                target.Name,
                target.Provider,
                BackupTargetStatus.Failed,
                message,
                SourceName: sourceName,
                SourceProvider: sourceProvider));
            Report(run, sourceName, sourceProvider, target.Name, BackupRunItemStatus.Failed, null, message: message);
        }
    }

    private static BackupRunStatus DecideStatus(RunContext run)
    {
        // Every result that is not Uploaded counts as failed, including the per-target failures
        // recorded for sources.
        var uploaded = run.TargetResults.Count(static result => result.Status == BackupTargetStatus.Uploaded);
        var failed = run.TargetResults.Count(static result => result.Status != BackupTargetStatus.Uploaded);
        // No upload at all fails the run, which also covers runs with no targets or no artifacts.
        if (uploaded == 0)
        {
            return BackupRunStatus.Failed;
        }

        return failed == 0 && run.SourceErrors.Count == 0 ? BackupRunStatus.Succeeded : BackupRunStatus.PartiallySucceeded;
    }

    private static string BuildMessage(RunContext run, BackupRunStatus status)
    {
        var uploaded = run.TargetResults.Count(static result => result.Status == BackupTargetStatus.Uploaded);
        // The arms are tried in order: cancellation first, then a job without targets, then
        // nothing to back up, then the status itself.
        var message = status switch
        {
            BackupRunStatus.Cancelled => "Yedekleme iptal edildi.",
            _ when run.Request.Targets.Count == 0 => "Yedekleme işinde depolama hedefi yok.",
            _ when run.Artifacts.Count == 0 && run.SourceErrors.Count == 0 => "Yedeklenecek kaynak bulunamadı.",
            BackupRunStatus.Succeeded => $"Yedekleme tamamlandı: {run.Artifacts.Count} yedek, {uploaded} yükleme.",
            BackupRunStatus.PartiallySucceeded => $"Yedekleme kısmen tamamlandı: {uploaded}/{run.TargetResults.Count} yükleme başarılı.",
            _ => "Yedekleme başarısız."
        };
        // Source errors come first, then failed target results whose "source: message" is not
        // already a source error; for example, a source Db1 failing with "timeout" is listed once,
        // not once per target.
        var failures = run.SourceErrors
            .Concat(run.TargetResults
                .Where(result => result.Status != BackupTargetStatus.Uploaded && !run.SourceErrors.Contains($"{result.SourceName}: {result.Message}"))
                .Select(static result => $"{result.SourceName} → {result.TargetName}: {result.Message}"))
            .ToArray();
        return failures.Length == 0 ? message : message + " " + string.Join(" ", failures);
    }

    private async Task SaveCheckpointAsync(RunContext run, CancellationToken cancellationToken)
    {
        // Runs without a job id are never checkpointed, so they cannot be resumed.
        if (string.IsNullOrWhiteSpace(run.Request.JobId))
        {
            return;
        }

        // The lists are copied into arrays, so the saved state does not change as the run goes on.
        await resumableRunStateStore.SaveAsync(
            new ResumableRunState(
                run.RunId,
                run.Request.JobId,
                run.Request.JobName ?? string.Empty,
                run.StartedAt,
                run.WorkingDirectoryPath,
                run.Artifacts.ToArray(),
                run.Uploads.ToArray(),
                DateTimeOffset.UtcNow),
            cancellationToken).ConfigureAwait(false);
    }

    private async Task DiscardCheckpointAsync(RunContext run, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrWhiteSpace(run.Request.JobId))
        {
            // The checkpoint goes first, so a working folder that cannot be deleted is no longer
            // resumable.
            await resumableRunStateStore.DeleteAsync(run.Request.JobId, cancellationToken).ConfigureAwait(false);
        }

        try
        {
            // Removing the folder also deletes the locally built artifacts; a failure is only
            // logged.
            if (Directory.Exists(run.WorkingDirectoryPath))
            {
                Directory.Delete(run.WorkingDirectoryPath, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            logger.LogWarning(ex, "Working folder {WorkingDirectoryPath} could not be removed.", run.WorkingDirectoryPath);
        }
    }

    private static void ReportAll(RunContext run, IReadOnlyCollection<FileSystemSourceOptions> fileSources, BackupRunItemStatus status, string? message)
    {
        foreach (var source in run.Request.Sources)
        {
            ReportSource(run, source.Name, source.Provider.ToString(), status, message);
        }

        foreach (var source in fileSources)
        {
            ReportSource(run, source.Name, FileSystemSourceProvider, status, message);
        }
    }

    private static void ReportSource(RunContext run, string sourceName, string sourceType, BackupRunItemStatus status, string? message)
    {
        // Progress is per source and target pair, so with no targets nothing is reported.
        foreach (var target in run.Request.Targets)
        {
            Report(run, sourceName, sourceType, target.Name, status, null, message: message);
        }
    }

    private static void Report(
        RunContext run,
        string sourceName,
        string sourceType,
        string targetName,
        BackupRunItemStatus status,
        double? fraction,
        int? retryAttempt = null,
        int? retryMaxAttempts = null,
        string? message = null)
    {
        // Without a progress sink every report is dropped.
        run.Progress?.Report(new BackupUploadProgress(sourceName, sourceType, targetName, status, fraction, retryAttempt, retryMaxAttempts, message));
    }

    /// <summary>
    /// Everything one run accumulates; the lists are filled as sources and uploads finish.
    /// </summary>
    private sealed record RunContext(
        string RunId,
        DateTimeOffset StartedAt,
        string WorkingDirectoryPath,
        BackupRunRequest Request,
        IProgress<BackupUploadProgress>? Progress)
    {
        public List<DatabaseBackupResult> DatabaseBackups { get; } = [];

        public List<BackupArtifact> Artifacts { get; } = [];

        public List<BackupTargetResult> TargetResults { get; } = [];

        public List<ResumableTargetUploadState> Uploads { get; } = [];

        /// <summary>
        /// Manifests are keyed by the artifact's file path, compared ordinally, matching the lookup
        /// in UploadArtifactAsync.
        /// </summary>
        public Dictionary<string, FileBackupManifest> PendingManifests { get; } = new(StringComparer.Ordinal);

        /// <summary>
        /// Each entry is "source name: message", as RecordSourceFailure writes it.
        /// </summary>
        public List<string> SourceErrors { get; } = [];
    }

    /// <summary>
    /// Reports on the caller's thread, so an item's last fraction never arrives after its final
    /// status, as it could with Progress&lt;T&gt;.
    /// </summary>
    private sealed class SynchronousProgress<T>(Action<T> report) : IProgress<T>
    {
        public void Report(T value) => report(value);
    }
}

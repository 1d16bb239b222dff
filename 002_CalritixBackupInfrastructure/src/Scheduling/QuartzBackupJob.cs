using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Application.Scheduling;
using Microsoft.Extensions.Logging;
using Quartz;

namespace Calritix.Backup.Infrastructure.Scheduling;

/// <summary>
/// What a Quartz trigger runs: one backup job, named by the job data, through the run
/// coordinator. A run-now trigger also carries who asked and whether to resume.
/// </summary>
public sealed class QuartzBackupJob : IJob
{
    internal const string JobIdKey = "jobId";
    internal const string IsManualRunKey = "isManualRun";
    internal const string RequestedByKey = "requestedBy";
    internal const string ResumeIfAvailableKey = "resumeIfAvailable";

    private readonly IBackupRunCoordinator coordinator;
    private readonly ILogger<QuartzBackupJob> logger;

    public QuartzBackupJob(IBackupRunCoordinator coordinator, ILogger<QuartzBackupJob> logger)
    {
        this.coordinator = coordinator;
        this.logger = logger;
    }

    /// <summary>
    /// The run's outcome is already in the history, so a failed run is logged here and not thrown
    /// back into the scheduler.
    /// </summary>
    public async ValueTask Execute(IJobExecutionContext context, CancellationToken cancellationToken)
    {
        var data = context.MergedJobDataMap;
        var jobId = ReadString(data, JobIdKey);
        if (string.IsNullOrWhiteSpace(jobId))
        {
            logger.LogWarning("Backup trigger {TriggerKey} fired without a job id.", context.Trigger.Key);
            return;
        }

        var request = new BackupJobRunRequest(
            jobId,
            IsManualRun: ReadBoolean(data, IsManualRunKey),
            RequestedBy: ReadString(data, RequestedByKey),
            ResumeIfAvailable: ReadBoolean(data, ResumeIfAvailableKey));

        try
        {
            var result = await coordinator.RunJobAsync(request, cancellationToken).ConfigureAwait(false);
            logger.LogInformation("Backup job {JobId} finished with {Status}: {Message}", jobId, result.Status, result.Message);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogError(ex, "Backup job {JobId} failed.", jobId);
        }
    }

    private static string? ReadString(JobDataMap data, string key)
    {
        return data.TryGetValue(key, out var value) ? value?.ToString() : null;
    }

    private static bool ReadBoolean(JobDataMap data, string key)
    {
        return data.TryGetValue(key, out var value)
            && (value is true || (value is string text && bool.TryParse(text, out var parsed) && parsed));
    }
}

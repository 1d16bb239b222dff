using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Shared.Scheduling;
using Quartz;

namespace Calritix.Backup.Infrastructure.Scheduling;

/// <summary>
/// Keeps one durable Quartz job per backup job (key = the backup job id, group "backup-jobs") with
/// at most one cron trigger; run-now requests fire the same Quartz job once. The scheduler is
/// started on first use.
/// </summary>
public sealed class QuartzBackupJobScheduler : IBackupJobScheduler
{
    private const string JobGroup = "backup-jobs";
    private const string CronTriggerGroup = "backup-schedules";

    private readonly ISchedulerFactory schedulerFactory;

    public QuartzBackupJobScheduler(ISchedulerFactory schedulerFactory)
    {
        this.schedulerFactory = schedulerFactory;
    }

    /// <summary>
    /// Replaces the job's schedule. A manual, disabled, ended or cron-less job is left with no
    /// schedule. runMissedScheduleOnServiceStart makes a time missed while the service was down
    /// fire once when it is back; otherwise missed times are skipped.
    /// </summary>
    public async Task ScheduleAsync(BackupJobOptions job, bool runMissedScheduleOnServiceStart, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(job);
        ArgumentException.ThrowIfNullOrWhiteSpace(job.Id);

        var scheduler = await GetStartedSchedulerAsync(cancellationToken).ConfigureAwait(false);
        await EnsureJobAsync(scheduler, job.Id, cancellationToken).ConfigureAwait(false);
        var triggerKey = new TriggerKey(job.Id, CronTriggerGroup);
        await scheduler.UnscheduleJob(triggerKey, cancellationToken).ConfigureAwait(false);

        if (!job.IsEnabled
            || job.ScheduleKind != BackupScheduleKind.Cron
            || string.IsNullOrWhiteSpace(job.CronExpression)
            || job.EndDate is { } endDate && endDate <= DateTimeOffset.UtcNow)
        {
            return;
        }

        var schedule = CronScheduleBuilder.Create(job.CronExpression.Trim())
            .InTimeZone(ResolveTimeZone(job.TimeZoneId))
            .WithMisfireInstruction(runMissedScheduleOnServiceStart
                ? CronTriggerMisfireInstruction.FireAndProceed
                : CronTriggerMisfireInstruction.DoNothing);
        var trigger = TriggerBuilder.Create()
            .WithIdentity(triggerKey)
            .ForJob(new JobKey(job.Id, JobGroup))
            .WithDescription(job.Name)
            .WithSchedule(schedule)
            .EndAt(job.EndDate)
            .Build();
        await scheduler.ScheduleJob(trigger, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    public async Task UnscheduleAsync(string jobId, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(jobId);

        var scheduler = await GetStartedSchedulerAsync(cancellationToken).ConfigureAwait(false);
        await scheduler.UnscheduleJob(new TriggerKey(jobId, CronTriggerGroup), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns once the run is queued; the run itself goes on in the scheduler's thread pool.
    /// </summary>
    public async Task RunNowAsync(BackupJobRunRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrWhiteSpace(request.JobId);

        var scheduler = await GetStartedSchedulerAsync(cancellationToken).ConfigureAwait(false);
        await EnsureJobAsync(scheduler, request.JobId, cancellationToken).ConfigureAwait(false);
        var data = new JobDataMap
        {
            { QuartzBackupJob.IsManualRunKey, request.IsManualRun },
            { QuartzBackupJob.ResumeIfAvailableKey, request.ResumeIfAvailable }
        };
        if (request.RequestedBy is not null)
        {
            data.Add(QuartzBackupJob.RequestedByKey, request.RequestedBy);
        }

        await scheduler.TriggerJob(new JobKey(request.JobId, JobGroup), data, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Only jobs that have a cron schedule; jobs known just from run-now requests are left out.
    /// </summary>
    public async Task<IReadOnlyCollection<string>> GetScheduledJobIdsAsync(CancellationToken cancellationToken = default)
    {
        var scheduler = await GetStartedSchedulerAsync(cancellationToken).ConfigureAwait(false);
        var triggerKeys = await scheduler.GetTriggerKeys(GroupMatcher<TriggerKey>.GroupEquals(CronTriggerGroup), cancellationToken).ConfigureAwait(false);
        return triggerKeys.Select(static key => key.Name).ToArray();
    }

    private async Task<IScheduler> GetStartedSchedulerAsync(CancellationToken cancellationToken)
    {
        var scheduler = await schedulerFactory.GetScheduler(cancellationToken).ConfigureAwait(false);
        if (scheduler.Status != SchedulerStatus.Running)
        {
            await scheduler.Start(cancellationToken).ConfigureAwait(false);
        }

        return scheduler;
    }

    /// <summary>
    /// The Quartz job is stored durably so it stays while it has no cron trigger and can still be
    /// fired on request.
    /// </summary>
    private static async Task EnsureJobAsync(IScheduler scheduler, string jobId, CancellationToken cancellationToken)
    {
        var jobKey = new JobKey(jobId, JobGroup);
        if (await scheduler.GetJobDetail(jobKey, cancellationToken).ConfigureAwait(false) is not null)
        {
            return;
        }

        var jobDetail = JobBuilder.Create<QuartzBackupJob>()
            .WithIdentity(jobKey)
            .UsingJobData(QuartzBackupJob.JobIdKey, jobId)
            .StoreDurably()
            .Build();
        await scheduler.AddJob(jobDetail, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Windows and IANA ids are both accepted; a blank or unknown id uses the machine's local time.
    /// </summary>
    private static TimeZoneInfo ResolveTimeZone(string timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return TimeZoneInfo.Local;
        }

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId.Trim());
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return TimeZoneInfo.Local;
        }
    }
}

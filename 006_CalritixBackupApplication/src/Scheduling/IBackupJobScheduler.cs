/*
 * Contract for job scheduling. It schedules a job, optionally running a missed schedule when the
 * service starts, unschedules by id, runs a job now, and lists the scheduled job ids.
 */
using Calritix.Backup.Shared.Scheduling;

namespace Calritix.Backup.Application.Scheduling;

public interface IBackupJobScheduler
{
    Task ScheduleAsync(BackupJobOptions job, bool runMissedScheduleOnServiceStart, CancellationToken cancellationToken = default);

    Task UnscheduleAsync(string jobId, CancellationToken cancellationToken = default);

    Task RunNowAsync(BackupJobRunRequest request, CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<string>> GetScheduledJobIdsAsync(CancellationToken cancellationToken = default);
}

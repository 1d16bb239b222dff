/*
 * Counts the runs in progress for each job id, ignoring case, so that callers can turn down a new
 * run once a job reaches its limit. Every TryEnter that returns true must be paired with one Exit,
 * which lowers the same shared count.
 */
using System.Collections.Concurrent;
using Calritix.Backup.Application.Backup.Jobs;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class BackupJobConcurrencyGuard : IBackupJobConcurrencyGuard
{
    private readonly ConcurrentDictionary<string, int> activeCounts = new(StringComparer.OrdinalIgnoreCase);

    public bool TryEnter(string jobId, int maxConcurrentRuns)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(jobId);
        // A limit of zero or less is treated as one run at a time.
        var maxRuns = maxConcurrentRuns > 0 ? maxConcurrentRuns : 1;

        while (true)
        {
            var currentCount = activeCounts.GetOrAdd(jobId, 0);
            if (currentCount >= maxRuns)
            {
                return false;
            }

            // This update succeeds only if the count is still the value read above. If another
            // thread changed it first, the loop reads it again, so two callers can never both take
            // the last free slot.
            if (activeCounts.TryUpdate(jobId, currentCount + 1, currentCount))
            {
                return true;
            }
        }
    }

    public void Exit(string jobId)
    {
        if (string.IsNullOrWhiteSpace(jobId))
        {
            return;
        }

        // An Exit for an id that was never entered stores zero. The count never drops below zero.
        activeCounts.AddOrUpdate(
            jobId,
            0,
            static (_, current) => Math.Max(0, current - 1));
    }
}

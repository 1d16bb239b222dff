/*
 * Limits concurrent runs per job id: TryEnter checks against maxConcurrentRuns, and Exit releases
 * the slot.
 */
using System.Collections.Concurrent;

namespace Calritix.Backup.Application.Backup.Jobs;

public interface IBackupJobConcurrencyGuard
{
    bool TryEnter(string jobId, int maxConcurrentRuns);

    void Exit(string jobId);
}

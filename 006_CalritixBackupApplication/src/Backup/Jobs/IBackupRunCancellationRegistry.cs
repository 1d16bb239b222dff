/*
 * Maps run ids to cancellation tokens that can be cancelled by id and later unregistered.
 */
using System.Collections.Concurrent;

namespace Calritix.Backup.Application.Backup.Jobs;

public interface IBackupRunCancellationRegistry
{
    CancellationToken Register(string runId, CancellationToken externalToken);

    bool TryCancel(string runId);

    void Unregister(string runId);
}

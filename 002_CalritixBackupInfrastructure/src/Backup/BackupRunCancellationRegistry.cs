/*
 * Keeps one cancellation source per run id, ignoring case, each linked to the caller's token. A
 * run can then be cancelled either by that token or by id. Register creates the source, TryCancel
 * fires it, and Unregister removes and disposes it when the run is over.
 */
using System.Collections.Concurrent;
using Calritix.Backup.Application.Backup.Jobs;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class BackupRunCancellationRegistry : IBackupRunCancellationRegistry
{
    private readonly ConcurrentDictionary<string, CancellationTokenSource> tokenSources = new(StringComparer.OrdinalIgnoreCase);

    public CancellationToken Register(string runId, CancellationToken externalToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(runId);

        var linked = CancellationTokenSource.CreateLinkedTokenSource(externalToken);

        // Registering the same id again disposes the earlier source. From then on, TryCancel
        // reaches only the newest registration.
        if (tokenSources.TryRemove(runId, out var old))
        {
            old.Dispose();
        }

        tokenSources[runId] = linked;
        return linked.Token;
    }

    public bool TryCancel(string runId)
    {
        if (string.IsNullOrWhiteSpace(runId))
        {
            return false;
        }

        if (!tokenSources.TryGetValue(runId, out var cts))
        {
            return false;
        }

        try
        {
            cts.Cancel();
            return true;
        }
        catch (ObjectDisposedException)
        {
            // If a concurrent Unregister or Register has just disposed the source, the call
            // returns false instead of throwing.
            return false;
        }
    }

    public void Unregister(string runId)
    {
        if (string.IsNullOrWhiteSpace(runId))
        {
            return;
        }

        if (tokenSources.TryRemove(runId, out var cts))
        {
            cts.Dispose();
        }
    }
}

using Calritix.Backup.Application.Recovery;

namespace Calritix.Backup.Infrastructure.Recovery;

/// <summary>
/// Process-wide gate: every waiter is released by the first MarkResolved, and waiters arriving
/// after it pass at once.
/// </summary>
public sealed class CloudRecoveryGate : ICloudRecoveryGate
{
    private readonly TaskCompletionSource resolution = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Cancelling gives up this caller's wait only; the gate itself stays closed.
    /// </summary>
    public Task WaitForResolutionAsync(CancellationToken cancellationToken = default)
    {
        return resolution.Task.WaitAsync(cancellationToken);
    }

    public void MarkResolved()
    {
        resolution.TrySetResult();
    }
}

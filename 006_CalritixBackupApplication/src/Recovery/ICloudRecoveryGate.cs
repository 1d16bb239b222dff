/*
 * Lets callers await a cloud recovery resolution that MarkResolved signals.
 */
namespace Calritix.Backup.Application.Recovery;

public interface ICloudRecoveryGate
{
    Task WaitForResolutionAsync(CancellationToken cancellationToken = default);

    void MarkResolved();
}

/*
 * Contract that checks platform health and returns a PlatformHealthStatus.
 */
namespace Calritix.Backup.Application.Platform;

public interface IPlatformHealthClient
{
    Task<PlatformHealthStatus> CheckAsync(CancellationToken cancellationToken = default);
}

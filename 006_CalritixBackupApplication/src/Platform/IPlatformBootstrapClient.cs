/*
 * Contract that asks whether the platform needs bootstrapping and creates its first admin account.
 */
namespace Calritix.Backup.Application.Platform;

public interface IPlatformBootstrapClient
{
    Task<bool> NeedsBootstrapAsync(CancellationToken cancellationToken = default);

    Task CreateFirstAdminAsync(string emailAddress, string password, string displayName, CancellationToken cancellationToken = default);
}

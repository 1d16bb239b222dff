/*
 * Contract that signs in to the platform and returns a session.
 */
namespace Calritix.Backup.Application.Platform;

public interface IPlatformAuthClient
{
    Task<PlatformAuthSession> SignInAsync(PlatformSignInRequest request, CancellationToken cancellationToken = default);
}

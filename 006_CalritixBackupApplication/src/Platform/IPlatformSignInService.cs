/*
 * Contract that signs in with a PlatformSignInRequest and returns a PlatformSignInResponse.
 */
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Application.Platform;

public interface IPlatformSignInService
{
    Task<PlatformSignInResponse> SignInAsync(PlatformSignInRequest request, CancellationToken cancellationToken = default);
}

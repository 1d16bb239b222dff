/*
 * Sign-in result with the same fields as PlatformAuthSession: user ID, token, expiry, email and
 * roles.
 */
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Application.Platform;

public sealed record PlatformSignInResponse(
    Guid UserId,
    string AccessToken,
    DateTimeOffset ExpiresAt,
    string EmailAddress,
    IReadOnlyList<PlatformUserRole> Roles);

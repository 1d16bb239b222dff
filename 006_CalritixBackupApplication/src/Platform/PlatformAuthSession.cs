/*
 * Immutable record holding a signed-in user's ID, access token, expiry time, email and roles.
 */
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Application.Platform;

public sealed record PlatformAuthSession(
    Guid UserId,
    string AccessToken,
    DateTimeOffset ExpiresAt,
    string EmailAddress,
    IReadOnlyList<PlatformUserRole> Roles);

/*
 * Error payload with message and detail; the code and conflicting-session expiry default to null.
 */
namespace Calritix.Backup.Application.Platform;

public sealed record PlatformErrorResponse(
    string Message,
    string Detail,
    string? Code = null,
    DateTimeOffset? ConflictingSessionExpiresAtUtc = null);

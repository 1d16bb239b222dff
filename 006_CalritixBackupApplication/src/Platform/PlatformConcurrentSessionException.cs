/*
 * Exception raised when the account already has an open session elsewhere, exposing that session's
 * expiry as ActiveSessionExpiresAtUtc.
 */
namespace Calritix.Backup.Application.Platform;

public sealed class PlatformConcurrentSessionException : Exception
{
    public PlatformConcurrentSessionException(DateTimeOffset activeSessionExpiresAtUtc)
        : base("Bu hesapla başka bir yerde açık bir oturum var.")
    {
        ActiveSessionExpiresAtUtc = activeSessionExpiresAtUtc;
    }

    public DateTimeOffset ActiveSessionExpiresAtUtc { get; }
}

/*
 * Platform error code constants; this one names a concurrent session that is already active.
 */
namespace Calritix.Backup.Application.Platform;

public static class PlatformErrorCodes
{
    public const string ConcurrentSessionActive = "CONCURRENT_SESSION_ACTIVE";
}

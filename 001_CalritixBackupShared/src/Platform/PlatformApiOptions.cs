/*
 * Settings for calling the platform API; BaseAddress may be null, and the timeout defaults to
 * thirty seconds.
 */
namespace Calritix.Backup.Shared.Platform;

public sealed class PlatformApiOptions
{
    public Uri? BaseAddress { get; set; }

    public string? ClientApiKey { get; set; }

    public string SignInPath { get; set; } = "/api/auth/sign-in";

    public int TimeoutSeconds { get; set; } = 30;
}

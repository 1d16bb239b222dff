/*
 * Holds the configured access-token lifetime, defaulting to 60 minutes, and a list of users, each
 * given by email address, SHA-256 password hash and role.
 */
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Infrastructure.Platform;

public sealed class PlatformIdentityOptions
{
    public int AccessTokenLifetimeMinutes { get; set; } = 60;

    public List<PlatformIdentityUserOptions> Users { get; set; } = [];
}

public sealed class PlatformIdentityUserOptions
{
    public string EmailAddress { get; set; } = string.Empty;

    public string PasswordSha256Hash { get; set; } = string.Empty;

    public PlatformUserRole Role { get; set; }
}

/*
 * A read-only summary of the signed-in administrator's own account. LastSignInAtUtc is nullable,
 * unlike the creation time.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform administrator's own profile summary.
/// </summary>
public sealed class PlatformProfile
{
    public required string EmailAddress { get; init; }

    public required string DisplayName { get; init; }

    public required string RoleText { get; init; }

    public bool IsActive { get; init; }

    public DateTimeOffset CreatedAtUtc { get; init; }

    public DateTimeOffset? LastSignInAtUtc { get; init; }
}

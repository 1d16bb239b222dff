using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform-scope users' grid row.
/// </summary>
public sealed class PlatformUserRow
{
    public required string UserId { get; init; }

    public required string DisplayName { get; init; }

    public required string EmailAddress { get; init; }

    public required IReadOnlyList<PlatformUserRole> Roles { get; init; }

    public bool IsActive { get; init; }

    public DateTimeOffset? LastLoginAtUtc { get; init; }

    public string StatusText => this.IsActive ? "Aktif" : "Pasif";

    /// <summary>
    /// Checks only the Admin role; other roles do not count.
    /// </summary>
    public bool IsAdministrator => this.Roles.Contains(PlatformUserRole.Admin);

    /// <summary>
    /// Recomputed on each read; an empty role list shows "Rol yok".
    /// </summary>
    public string RoleDisplayText => PlatformRoleDisplay.ToDisplayText(this.Roles);
}

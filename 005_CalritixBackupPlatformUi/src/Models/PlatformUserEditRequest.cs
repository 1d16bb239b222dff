/*
 * Mutable input for the platform user editor. Roles defaults to an empty array, and
 * InitialPassword may stay null.
 */
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform user editor input.
/// </summary>
public sealed class PlatformUserEditRequest
{
    public string EmailAddress { get; set; } = string.Empty;

    public string DisplayName { get; set; } = string.Empty;

    public string? InitialPassword { get; set; }

    public IReadOnlyList<PlatformUserRole> Roles { get; set; } = Array.Empty<PlatformUserRole>();
}

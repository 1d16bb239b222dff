/*
 * Turns lists of platform roles into comma-separated display text and parses role names into enum
 * values. The string overload parses first, so unrecognized names drop out of the text.
 */
using Calritix.Backup.Shared.Platform;
using Calritix.Platform.Common.Localization;

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Renders platform roles as localized display text and parses role names back to
/// <see cref="PlatformUserRole"/> values.
/// </summary>
public static class PlatformRoleDisplay
{
    /// <summary>
    /// Null input, or a list that joins to nothing, gives the Rol yok placeholder instead of an
    /// empty string.
    /// </summary>
    public static string ToDisplayText(IEnumerable<PlatformUserRole> roles)
    {
        if (roles is null)
        {
            return "Rol yok";
        }

        var text = string.Join(", ", roles.Select(role => role.GetDisplayName()));

        return string.IsNullOrEmpty(text) ? "Rol yok" : text;
    }

    public static string ToDisplayText(IEnumerable<string> roleNames) =>
        ToDisplayText(ParseRoleNames(roleNames));

    public static IReadOnlyList<PlatformUserRole> ParseRoleNames(IEnumerable<string> roleNames)
    {
        if (roleNames is null)
        {
            return Array.Empty<PlatformUserRole>();
        }

        // Enum.TryParse here is case-sensitive and failures are skipped, so ["Admin", "x"] yields
        // only Admin.
        return roleNames
            .Select(name => Enum.TryParse<PlatformUserRole>(name, out var parsed) ? parsed : (PlatformUserRole?)null)
            .Where(parsed => parsed is not null)
            .Select(parsed => parsed!.Value)
            .ToArray();
    }
}

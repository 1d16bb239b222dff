/*
 * Holds the unlock password settings, which start as an empty salt and hash.
 */
namespace Calritix.Backup.Shared.Configuration;

public sealed class SecurityOptions
{
    public SecurityPasswordOptions UnlockPassword { get; set; } = new();
}

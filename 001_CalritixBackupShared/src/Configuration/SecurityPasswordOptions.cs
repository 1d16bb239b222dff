/*
 * Stores the Base64 salt and hash for a password; an empty Hash makes
 * BackupPasswordHasher.IsConfigured return false.
 */
namespace Calritix.Backup.Shared.Configuration;

public sealed class SecurityPasswordOptions
{
    public string Salt { get; set; } = string.Empty;

    public string Hash { get; set; } = string.Empty;
}

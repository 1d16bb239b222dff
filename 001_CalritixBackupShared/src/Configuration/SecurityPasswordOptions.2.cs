namespace Calritix.Backup.Shared.Configuration;

/// <summary>
/// Empty strings by default, meaning no password is configured.
/// </summary>
public sealed class SecurityPasswordOptions
{
    public string Salt { get; set; } = string.Empty;
    public string Hash { get; set; } = string.Empty;
}

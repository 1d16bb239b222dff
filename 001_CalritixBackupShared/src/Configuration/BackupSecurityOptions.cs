namespace Calritix.Backup.Shared.Configuration;

/// <summary>Gezgin erişimi ve indirme için şifre ayarları.</summary>
public sealed class BackupSecurityOptions
{
    /// <summary>
    /// Explorer access and downloads have separate password settings, both created non-null.
    /// </summary>
    public SecurityPasswordOptions ExplorerAccess { get; set; } = new();

    public SecurityPasswordOptions Download { get; set; } = new();
}

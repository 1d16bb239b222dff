namespace Calritix.Backup.Shared.Databases;

/// <summary>Bir veritabanı kaynağının bağlantı bilgileri.</summary>
public sealed class DatabaseConnectionOptions
{
    public string Host { get; set; } = string.Empty;

    /// <summary>
    /// Nullable so an unset port can be told apart from an explicit value.
    /// </summary>
    public int? Port { get; set; }

    public string? UserName { get; set; }

    public string? Password { get; set; }

    public bool UseIntegratedSecurity { get; set; }

    /// <summary>
    /// Encrypted connections are the default; certificate trust is a separate opt-in through
    /// TrustServerCertificate.
    /// </summary>
    public bool EncryptConnection { get; set; } = true;

    public bool TrustServerCertificate { get; set; }

    /// <summary>Yedekleme servisinin erişebildiği paylaşılan yedek klasörü (örneğin NAS veya admin$).</summary>
    public string? SharedBackupPath { get; set; }

    /// <summary>Bağlantıda aranacak veritabanları.</summary>
    public List<string> DatabaseNames { get; set; } = [];

    /// <summary>Sağlayıcıya özel ek ayarlar.</summary>
    public Dictionary<string, string> AdditionalProperties { get; set; } = [];
}

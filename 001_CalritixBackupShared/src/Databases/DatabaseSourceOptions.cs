namespace Calritix.Backup.Shared.Databases;

/// <summary>Bir veritabanı yedekleme kaynağı.</summary>
public sealed class DatabaseSourceOptions
{
    /// <summary>
    /// Each new instance gets a fresh 32-character hex GUID unless a stored value overwrites it.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public DatabaseProviderKind Provider { get; set; }

    public bool IsEnabled { get; set; } = true;

    public DatabaseConnectionOptions Connection { get; set; } = new();

    /// <summary>
    /// Compression and Encrypt are both off by default.
    /// </summary>
    public bool Compress { get; set; }

    /// <summary>Yedek dosyası üzerinde şifreleme.</summary>
    public bool Encrypt { get; set; }

    /// <summary>Sağlayıcıya özel yedek komutu zaman aşımı (saniye). Büyük veritabanları için artırın.</summary>
    public int BackupCommandTimeoutSeconds { get; set; } = 3600;

    /// <summary>Sağlayıcıya özel ek özellikler.</summary>
    public Dictionary<string, string> ProviderProperties { get; set; } = [];
}

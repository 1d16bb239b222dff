namespace Calritix.Backup.Shared.Configuration;

/// <summary>
/// Yedek dosyalarının genel şifreleme ayarları.
/// </summary>
public sealed class BackupEncryptionOptions
{
    /// <summary>Şifrelenmiş dosyanın biçimi.</summary>
    public BackupEncryptionFormat Format { get; set; }

    /// <summary>
    /// Defaults to empty; Format takes the enum's zero value unless set.
    /// </summary>
    public string Password { get; set; } = string.Empty;
}

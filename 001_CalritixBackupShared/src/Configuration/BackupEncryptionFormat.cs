namespace Calritix.Backup.Shared.Configuration;

/// <summary>
/// How a backup file is encrypted. Pbes2Aes is a ZIP whose entries are AES-256 encrypted with a
/// PBKDF2-derived key (ZipAesEncryptor); LegacyAesCbc is the older ".cbenc" file with AES-CBC and
/// an HMAC (BackupFileEncryptor).
/// </summary>
public enum BackupEncryptionFormat
{
    Pbes2Aes = 0,
    LegacyAesCbc = 1
}

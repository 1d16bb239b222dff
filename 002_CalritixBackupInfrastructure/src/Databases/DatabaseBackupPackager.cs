using System.IO.Compression;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// The packaging step every database provider runs on its finished native backup: with neither
/// compression nor encryption asked for, the backup file is stored as it is; otherwise it goes into
/// a ZIP (compressed or stored), which is then encrypted in the requested format (AES ZIP under the
/// same name, or ".cbenc" beside it). Only the packaged file is left behind.
/// </summary>
public static class DatabaseBackupPackager
{
    public static async Task<string> PackageAsync(
        string filePath,
        string databaseName,
        bool compress,
        bool encrypt,
        string? encryptionPassword,
        BackupEncryptionFormat format,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        if (!compress && !encrypt)
        {
            return filePath;
        }

        // Checked before anything is written, so a missing password leaves the native backup as
        // the only file on disk.
        if (encrypt && string.IsNullOrWhiteSpace(encryptionPassword))
        {
            throw new InvalidOperationException(
                "\"" + databaseName + "\" veritabanı için Şifreleme açık ama Ayarlar > Varsayılanlar'da bir yedekleme şifreleme parolası tanımlı değil.");
        }

        var zipFilePath = filePath + ".zip";
        await using (var stream = File.Create(zipFilePath))
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            // The entry keeps the native backup's own file name, so unpacking gives back the file
            // the engine's restore tool expects.
            var entry = archive.CreateEntry(
                Path.GetFileName(filePath),
                compress ? CompressionLevel.Optimal : CompressionLevel.NoCompression);
            await using var entryStream = entry.Open();
            await using var input = File.OpenRead(filePath);
            await input.CopyToAsync(entryStream, cancellationToken).ConfigureAwait(false);
        }

        File.Delete(filePath);
        if (!encrypt)
        {
            return zipFilePath;
        }

        if (format == BackupEncryptionFormat.LegacyAesCbc)
        {
            var encryptedFilePath = zipFilePath + ".cbenc";
            await BackupFileEncryptor.EncryptFileAsync(zipFilePath, encryptedFilePath, encryptionPassword!, cancellationToken).ConfigureAwait(false);
            File.Delete(zipFilePath);
            return encryptedFilePath;
        }

        // The AES zip replaces the plain one under the same name.
        var aesFilePath = zipFilePath + ".aes";
        await ZipAesEncryptor.EncryptZipAsync(zipFilePath, aesFilePath, encryptionPassword!, compress, cancellationToken).ConfigureAwait(false);
        File.Move(aesFilePath, zipFilePath, overwrite: true);
        return zipFilePath;
    }
}

/*
 * Rewrites a plain ZIP into an AES-256 password-protected ZIP one entry at a time, and turns such
 * a ZIP back into a plain one, streaming each entry between the two ZIP libraries rather than
 * extracting to disk. EncryptZipAsync reads with System.IO.Compression and writes with
 * SharpZipLib, and DecryptZipAsync does the reverse. IsEncryptedZip reports whether any entry is
 * encrypted and returns false for unreadable files. When decryption fails, the partial output file
 * is deleted, and a wrong password surfaces as BackupPasswordException.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.IO.Compression;

namespace Calritix.Backup.Shared.Backup;

public static class ZipAesEncryptor
{
    private const int AesKeySize = 256;

    public static async Task EncryptZipAsync(string plainZipPath, string encryptedZipPath, string password, bool compress, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        await using var input = File.OpenRead(plainZipPath);
        using var archive = new ZipArchive(input, ZipArchiveMode.Read);
        await using var output = File.Create(encryptedZipPath);
        // IsStreamOwner is false, so disposing the zip writer leaves output open for its own await
        // using disposal.
        using (var zipOutput = new ZipOutputStream(output) { IsStreamOwner = false, Password = password })
        {
            // Level 6 compresses; level 0 skips compression, but entries are still encrypted with
            // the password.
            zipOutput.SetLevel(compress ? 6 : 0);
            foreach (var sourceEntry in archive.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // System.IO.Compression marks directory entries with a trailing slash; they get an
                // entry header but no data.
                var isDirectory = sourceEntry.FullName.EndsWith('/');
                // Setting AESKeySize on each entry selects AES-256 instead of the older ZIP
                // password scheme.
                var encryptedEntry = new ZipEntry(sourceEntry.FullName)
                {
                    DateTime = sourceEntry.LastWriteTime.LocalDateTime,
                    AESKeySize = AesKeySize
                };

                zipOutput.PutNextEntry(encryptedEntry);
                if (!isDirectory)
                {
                    await using var entryStream = sourceEntry.Open();
                    await entryStream.CopyToAsync(zipOutput, cancellationToken).ConfigureAwait(false);
                }

                zipOutput.CloseEntry();
            }

            // Finish writes the central directory that completes the archive before output is
            // closed.
            zipOutput.Finish();
        }
    }

    public static bool IsEncryptedZip(string path)
    {
        try
        {
            using var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(path);
            // Stops at the first encrypted entry; an empty archive or one with only plain entries
            // yields false.
            foreach (ZipEntry entry in zip)
            {
                if (entry.IsCrypted)
                {
                    return true;
                }
            }

            return false;
        }
        catch (Exception ex) when (ex is ZipException or IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // Malformed, inaccessible or non-ZIP files count as not encrypted instead of throwing.
            return false;
        }
    }

    public static async Task DecryptZipAsync(string encryptedZipPath, string plainZipPath, string password, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        try
        {
            // The password set on the reader is applied when GetInputStream opens each encrypted
            // entry.
            using var zipFile = new ICSharpCode.SharpZipLib.Zip.ZipFile(encryptedZipPath) { Password = password };
            await using var output = File.Create(plainZipPath);
            using var archive = new ZipArchive(output, ZipArchiveMode.Create);

            foreach (ZipEntry entry in zipFile)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Directory entries are recreated empty so empty folders survive the round trip.
                if (entry.IsDirectory)
                {
                    archive.CreateEntry(entry.Name);
                    continue;
                }

                // Entries that are neither files nor directories are dropped.
                if (!entry.IsFile)
                {
                    continue;
                }

                // Only the entry name, timestamp and bytes carry across; Fastest keeps the plain
                // copy quick to write.
                var targetEntry = archive.CreateEntry(entry.Name, CompressionLevel.Fastest);
                targetEntry.LastWriteTime = new DateTimeOffset(entry.DateTime);
                await using var source = zipFile.GetInputStream(entry);
                await using var destination = targetEntry.Open();
                await source.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (ZipException ex) when (ex.Message.Contains("password", StringComparison.OrdinalIgnoreCase))
        {
            // A wrong password is recognised only by the word in the SharpZipLib message. The
            // using declarations in the try block have already closed the output, so the partial
            // file can be deleted before wrapping.
            TryDelete(plainZipPath);
            throw new BackupPasswordException("Şifreli ZIP açılamadı: parola yanlış.", ex);
        }
        catch
        {
            // Any other failure, including cancellation, also removes the partial file and
            // rethrows the original exception.
            TryDelete(plainZipPath);
            throw;
        }
    }

    /// <summary>
    /// Best-effort delete: I/O and access errors are swallowed so they never replace the exception
    /// being thrown.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}

/// <summary>
/// Derives from CryptographicException, so callers catching cryptographic failures also catch a
/// wrong ZIP password.
/// </summary>
public sealed class BackupPasswordException(string message, Exception? innerException = null) : System.Security.Cryptography.CryptographicException(message, innerException);

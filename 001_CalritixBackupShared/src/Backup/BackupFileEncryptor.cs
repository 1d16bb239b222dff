/*
 * Encrypts a file into the .cbenc layout and decrypts it back, streaming 81,920-byte buffers so a
 * large backup is never held whole in memory. Encryption writes header, ciphertext and tag in one
 * pass and feeds every byte except the tag through one HMAC. Decryption reads the file twice:
 * first to check the tag over header and ciphertext, then, only on a match, again from the first
 * ciphertext byte to decrypt. DeriveKeys gives both keys from the password and the header's salt,
 * and a failed encrypt or decrypt deletes the destination before the exception goes on.
 */
using System.Security.Cryptography;
using System.Text;

namespace Calritix.Backup.Shared.Backup;

/// <summary>
/// The ".cbenc" backup file format (BackupEncryptionFormat.LegacyAesCbc): the header "CBENC", a
/// version byte, a 16-byte salt and a 16-byte IV, then the AES-256-CBC ciphertext of the whole
/// file, then an HMAC-SHA256 of everything before it. Both keys come from the password through
/// PBKDF2-HMAC-SHA256 with the salt; the HMAC is checked before anything is decrypted, so a wrong
/// password is reported as BackupPasswordException and leaves no output.
/// </summary>
public static class BackupFileEncryptor
{
    private static readonly byte[] Magic = "CBENC"u8.ToArray();
    private const byte FormatVersion = 1;
    private const int SaltSize = 16;
    private const int IvSize = 16;
    private const int TagSize = 32;
    /// <summary>
    /// 5 magic bytes, 1 version byte, 16 salt bytes and 16 IV bytes give 38; the 5 must stay equal
    /// to Magic's length.
    /// </summary>
    private const int HeaderSize = 5 + 1 + SaltSize + IvSize;
    /// <summary>
    /// The count is not stored in the file, so a different value derives different keys and
    /// existing files would fail their tag check.
    /// </summary>
    private const int Iterations = 210_000;
    // A multiple of the AES block size, so every full buffer is whole blocks.
    private const int BufferSize = 81_920;

    public static async Task EncryptFileAsync(string sourcePath, string destinationPath, string password, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        // A fresh salt and IV per file mean the same password gives different keys and different
        // ciphertext on every run.
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var iv = RandomNumberGenerator.GetBytes(IvSize);
        var (encryptionKey, macKey) = DeriveKeys(password, salt);
        var header = new byte[HeaderSize];
        Magic.CopyTo(header, 0);
        header[Magic.Length] = FormatVersion;
        salt.CopyTo(header, Magic.Length + 1);
        iv.CopyTo(header, Magic.Length + 1 + SaltSize);

        try
        {
            await using var input = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);
            await using var output = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, useAsync: true);
            using var aes = Aes.Create();
            using var encryptor = aes.CreateEncryptor(encryptionKey, iv);
            using var mac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, macKey);

            // The header also goes into the HMAC, so a changed version, salt or IV fails the tag
            // check on decryption.
            await WriteAsync(output, mac, header, header.Length, cancellationToken).ConfigureAwait(false);
            var buffer = new byte[BufferSize];
            // One extra block of room beyond a full buffer for what TransformBlock writes.
            var transformed = new byte[BufferSize + IvSize];
            while (true)
            {
                // ReadAtLeastAsync returns fewer bytes than asked only at end of input, so a short
                // read marks the last buffer.
                var read = await input.ReadAtLeastAsync(buffer, buffer.Length, throwOnEndOfStream: false, cancellationToken).ConfigureAwait(false);
                // Example: a 100,000-byte file gives one full 81,920-byte buffer, then 18,080
                // bytes, which is whole blocks, so PKCS7 adds a full block: 18,096 bytes out,
                // 100,016 in all. A file of exactly 81,920 bytes ends with an empty read that
                // still yields one 16-byte block, so the ciphertext is never empty.
                if (read < buffer.Length)
                {
                    // The last, partial buffer (possibly empty) gets the PKCS7 padding.
                    var finalBlock = encryptor.TransformFinalBlock(buffer, 0, read);
                    await WriteAsync(output, mac, finalBlock, finalBlock.Length, cancellationToken).ConfigureAwait(false);
                    break;
                }

                var count = encryptor.TransformBlock(buffer, 0, read, transformed, 0);
                await WriteAsync(output, mac, transformed, count, cancellationToken).ConfigureAwait(false);
            }

            // The tag is written directly rather than through WriteAsync, so it is not hashed into
            // itself.
            await output.WriteAsync(mac.GetHashAndReset(), cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // The await using streams are disposed when the try block is left, so the partial file
            // is closed before this delete.
            TryDelete(destinationPath);
            throw;
        }
    }

    public static async Task DecryptFileAsync(string sourcePath, string destinationPath, string password, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        await using var input = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);
        // Everything between the 38-byte header and the 32-byte tag is ciphertext.
        var cipherLength = input.Length - HeaderSize - TagSize;
        var header = new byte[HeaderSize];
        // Real ciphertext has at least one padding block and only whole 16-byte blocks, so a
        // shorter or misaligned file is rejected before any key is derived.
        if (cipherLength <= 0 || cipherLength % IvSize != 0
            || await input.ReadAtLeastAsync(header, HeaderSize, throwOnEndOfStream: false, cancellationToken).ConfigureAwait(false) < HeaderSize
            || !HasMagic(header))
        {
            throw new InvalidDataException("Dosya bir .cbenc şifreli yedek değil: " + sourcePath);
        }

        var salt = header.AsSpan(Magic.Length + 1, SaltSize).ToArray();
        var iv = header.AsSpan(Magic.Length + 1 + SaltSize, IvSize).ToArray();
        var (encryptionKey, macKey) = DeriveKeys(password, salt);
        var buffer = new byte[BufferSize];

        // First pass: the tag must match before a single byte is decrypted.
        using (var mac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA256, macKey))
        {
            mac.AppendData(header);
            for (var remaining = cipherLength; remaining > 0;)
            {
                // Each read is capped at what is left of the ciphertext, so the stored tag never
                // enters the hash.
                var read = await input.ReadAsync(buffer.AsMemory(0, (int)Math.Min(BufferSize, remaining)), cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }

                mac.AppendData(buffer, 0, read);
                remaining -= read;
            }

            var storedTag = new byte[TagSize];
            await input.ReadExactlyAsync(storedTag, cancellationToken).ConfigureAwait(false);
            if (!CryptographicOperations.FixedTimeEquals(mac.GetHashAndReset(), storedTag))
            {
                // A wrong password and a modified file fail alike; the destination is not opened
                // until after this check, so nothing is written.
                throw new BackupPasswordException("Şifreli yedek açılamadı: parola yanlış veya dosya bozuk.");
            }
        }

        try
        {
            input.Position = HeaderSize;
            await using var output = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, useAsync: true);
            using var aes = Aes.Create();
            using var decryptor = aes.CreateDecryptor(encryptionKey, iv);
            var transformed = new byte[BufferSize + IvSize];
            var remaining = cipherLength;
            // Strictly greater leaves the last 1 to 81,920 bytes for TransformFinalBlock, which
            // strips the padding; with the 100,016-byte ciphertext above, one buffer goes through
            // the loop and the last 18,096 bytes decrypt to 18,080.
            while (remaining > BufferSize)
            {
                await input.ReadExactlyAsync(buffer, cancellationToken).ConfigureAwait(false);
                var count = decryptor.TransformBlock(buffer, 0, BufferSize, transformed, 0);
                await output.WriteAsync(transformed.AsMemory(0, count), cancellationToken).ConfigureAwait(false);
                remaining -= BufferSize;
            }

            await input.ReadExactlyAsync(buffer.AsMemory(0, (int)remaining), cancellationToken).ConfigureAwait(false);
            var finalBlock = decryptor.TransformFinalBlock(buffer, 0, (int)remaining);
            await output.WriteAsync(finalBlock, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            TryDelete(destinationPath);
            throw;
        }
    }

    /// <summary>
    /// Reports whether the file starts with the .cbenc header; a missing or unreadable file counts
    /// as not encrypted rather than throwing.
    /// </summary>
    public static bool IsEncryptedFile(string path)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            var header = new byte[HeaderSize];
            // Only size, magic and version are checked, not the tag, so a damaged file can still
            // report true.
            return stream.Length >= HeaderSize + TagSize
                && stream.ReadAtLeast(header, HeaderSize, throwOnEndOfStream: false) == HeaderSize
                && HasMagic(header);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    private static bool HasMagic(byte[] header) =>
        header.AsSpan(0, Magic.Length).SequenceEqual(Magic) && header[Magic.Length] == FormatVersion;

    private static (byte[] EncryptionKey, byte[] MacKey) DeriveKeys(string password, byte[] salt)
    {
        // The UTF-8 password yields 64 bytes: the first 32 are the AES-256 key, the last 32 the
        // HMAC key.
        var keys = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 64);
        return (keys[..32], keys[32..]);
    }

    private static async Task WriteAsync(Stream output, IncrementalHash mac, byte[] data, int count, CancellationToken cancellationToken)
    {
        // Hashing and writing the same count keeps the tag over exactly the bytes that reach the
        // file.
        mac.AppendData(data, 0, count);
        await output.WriteAsync(data.AsMemory(0, count), cancellationToken).ConfigureAwait(false);
    }

    private static void TryDelete(string path)
    {
        try
        {
            // I/O and access errors are swallowed so the caller sees the exception that caused the
            // cleanup.
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}

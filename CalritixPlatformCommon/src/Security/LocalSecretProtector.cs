using System.Security.Cryptography;
using System.Text;

namespace Calritix.Platform.Common.Security;

/// <summary>
/// Encrypts secrets kept on this machine with AES-256-GCM under a random key held in a key file of
/// the key directory. Unlike DPAPI the key belongs to no Windows account, so the console and the
/// service, which run under different accounts, open each other's values. Every purpose gets its
/// own key derived from the file's key, so a value protected for one purpose does not open under
/// another. Layout of a protected value: version byte, 12-byte nonce, 16-byte tag, cipher text.
/// </summary>
public static class LocalSecretProtector
{
    private const string KeyFileName = "local-secret.key";
    private const byte FormatVersion = 1;
    private const int KeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int HeaderSize = 1 + NonceSize + TagSize;

    /// <summary>
    /// Creates the key file in keyDirectory on first use; later calls reuse it.
    /// </summary>
    public static byte[] Protect(string purpose, byte[] data, string keyDirectory, ServiceSecretKeyLocation location)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(purpose);
        ArgumentNullException.ThrowIfNull(data);
        ArgumentException.ThrowIfNullOrWhiteSpace(keyDirectory);

        var key = DerivePurposeKey(LoadOrCreateKey(keyDirectory, location), purpose);
        var result = new byte[HeaderSize + data.Length];
        result[0] = FormatVersion;
        var nonce = result.AsSpan(1, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(key, TagSize);
        aes.Encrypt(nonce, data, result.AsSpan(HeaderSize), result.AsSpan(1 + NonceSize, TagSize));
        return result;
    }

    /// <summary>
    /// Throws CryptographicException when the key file is missing or the value was protected with
    /// another key or purpose, or has been altered.
    /// </summary>
    public static byte[] Unprotect(string purpose, byte[] protectedData, string keyDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(purpose);
        ArgumentNullException.ThrowIfNull(protectedData);
        ArgumentException.ThrowIfNullOrWhiteSpace(keyDirectory);

        if (protectedData.Length < HeaderSize || protectedData[0] != FormatVersion)
        {
            throw new CryptographicException("Korunan veri tanınmayan bir biçimde.");
        }

        var key = DerivePurposeKey(ReadKey(Path.Combine(keyDirectory, KeyFileName)), purpose);
        var plaintext = new byte[protectedData.Length - HeaderSize];
        using var aes = new AesGcm(key, TagSize);
        aes.Decrypt(
            protectedData.AsSpan(1, NonceSize),
            protectedData.AsSpan(HeaderSize),
            protectedData.AsSpan(1 + NonceSize, TagSize),
            plaintext);
        return plaintext;
    }

    /// <summary>
    /// Text form under the default key directory; the result is Base64.
    /// </summary>
    public static string Protect(string purpose, string plaintext)
    {
        ArgumentNullException.ThrowIfNull(plaintext);
        return Convert.ToBase64String(Protect(
            purpose,
            Encoding.UTF8.GetBytes(plaintext),
            ServiceSecretKeyLocation.GetKeyDirectory(),
            ServiceSecretKeyLocation.SecureDirectory));
    }

    public static string Unprotect(string purpose, string protectedBase64)
    {
        ArgumentNullException.ThrowIfNull(protectedBase64);
        return Encoding.UTF8.GetString(Unprotect(
            purpose,
            Convert.FromBase64String(protectedBase64),
            ServiceSecretKeyLocation.GetKeyDirectory()));
    }

    private static byte[] DerivePurposeKey(byte[] masterKey, string purpose)
        => HKDF.DeriveKey(HashAlgorithmName.SHA256, masterKey, KeySize, salt: null, info: Encoding.UTF8.GetBytes(purpose));

    private static byte[] LoadOrCreateKey(string keyDirectory, ServiceSecretKeyLocation location)
    {
        var keyFilePath = Path.Combine(keyDirectory, KeyFileName);
        if (File.Exists(keyFilePath))
        {
            return ReadKey(keyFilePath);
        }

        // The key is written to a temp file and moved into place, so a second process starting at
        // the same moment never reads a half-written key; whichever move comes first wins.
        var temporaryPath = keyFilePath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        var fileOptions = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
        if (location == ServiceSecretKeyLocation.SecureDirectory && !OperatingSystem.IsWindows())
        {
            Directory.CreateDirectory(keyDirectory, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            fileOptions.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
        }
        else
        {
            Directory.CreateDirectory(keyDirectory);
        }

        using (var stream = new FileStream(temporaryPath, fileOptions))
        {
            stream.Write(RandomNumberGenerator.GetBytes(KeySize));
        }

        try
        {
            File.Move(temporaryPath, keyFilePath, overwrite: false);
        }
        catch (IOException) when (File.Exists(keyFilePath))
        {
            File.Delete(temporaryPath);
        }

        return ReadKey(keyFilePath);
    }

    private static byte[] ReadKey(string keyFilePath)
    {
        if (!File.Exists(keyFilePath))
        {
            throw new CryptographicException($"Anahtar dosyası bulunamadı: {keyFilePath}");
        }

        var key = File.ReadAllBytes(keyFilePath);
        return key.Length == KeySize
            ? key
            : throw new CryptographicException($"Anahtar dosyası bozuk: {keyFilePath}");
    }
}

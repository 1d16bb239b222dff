using System.Security.Cryptography;
using System.Text;

namespace Calritix.Platform.Common.Activation;

/// <summary>
/// Encrypts what a client keeps in its tenant's platform storage (configuration snapshots, run
/// history catalogs), so that any machine holding the product's client API key can open it for the
/// same tenant after a reinstall. The AES-256-GCM key is derived with HKDF-SHA256 from the client
/// API key, salted with the tenant id and bound to the purpose; a wrong key, tenant or purpose, or
/// an altered envelope, fails to decrypt. Layout: version byte, 12-byte nonce, 16-byte tag, cipher
/// text.
/// </summary>
public static class TenantScopedCloudEnvelope
{
    private const byte FormatVersion = 1;
    private const int KeySize = 32;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int HeaderSize = 1 + NonceSize + TagSize;

    public static byte[] Encrypt(string purpose, string clientApiKey, Guid tenantId, byte[] plaintext)
    {
        ArgumentNullException.ThrowIfNull(plaintext);

        var result = new byte[HeaderSize + plaintext.Length];
        result[0] = FormatVersion;
        var nonce = result.AsSpan(1, NonceSize);
        RandomNumberGenerator.Fill(nonce);
        using var aes = new AesGcm(DeriveKey(purpose, clientApiKey, tenantId), TagSize);
        aes.Encrypt(nonce, plaintext, result.AsSpan(HeaderSize), result.AsSpan(1 + NonceSize, TagSize));
        return result;
    }

    /// <summary>
    /// Throws CryptographicException when the envelope does not open with these values.
    /// </summary>
    public static byte[] Decrypt(string purpose, string clientApiKey, Guid tenantId, byte[] envelope)
    {
        ArgumentNullException.ThrowIfNull(envelope);

        if (envelope.Length < HeaderSize || envelope[0] != FormatVersion)
        {
            throw new CryptographicException("Bulut zarfı tanınmayan bir biçimde.");
        }

        var plaintext = new byte[envelope.Length - HeaderSize];
        using var aes = new AesGcm(DeriveKey(purpose, clientApiKey, tenantId), TagSize);
        aes.Decrypt(
            envelope.AsSpan(1, NonceSize),
            envelope.AsSpan(HeaderSize),
            envelope.AsSpan(1 + NonceSize, TagSize),
            plaintext);
        return plaintext;
    }

    private static byte[] DeriveKey(string purpose, string clientApiKey, Guid tenantId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(purpose);
        ArgumentException.ThrowIfNullOrWhiteSpace(clientApiKey);

        return HKDF.DeriveKey(
            HashAlgorithmName.SHA256,
            Encoding.UTF8.GetBytes(clientApiKey),
            KeySize,
            salt: tenantId.ToByteArray(),
            info: Encoding.UTF8.GetBytes(purpose));
    }
}

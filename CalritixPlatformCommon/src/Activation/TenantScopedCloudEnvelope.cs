using System.Security.Cryptography;
using System.Text;

namespace Calritix.Platform.Common.Activation;

/// <summary>
<<<<<<< HEAD
/// Encrypts records a client keeps in its tenant's cloud storage (run-history catalogs, configuration
/// snapshots). The key is derived with HKDF-SHA256 from the client API key, a random salt and an info
/// string naming the purpose and the tenant, so a record opens only for the same purpose, key and tenant.
/// The data is sealed with AES-256-GCM; the header, purpose and tenant are authenticated as associated data.
/// Layout: "CTSE" | version (1) | salt (16) | nonce (12) | tag (16) | ciphertext.
/// </summary>
public static class TenantScopedCloudEnvelope
{
    private static readonly byte[] Magic = "CTSE"u8.ToArray();
    private const byte Version = 1;
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int KeySize = 32;

    /// <summary>
    /// Seals <paramref name="plaintext"/>; each call uses a fresh salt and nonce, so the same input
    /// gives a different envelope every time.
    /// </summary>
    public static byte[] Encrypt(string purpose, string clientApiKey, Guid tenantId, byte[] plaintext)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(purpose);
        ArgumentException.ThrowIfNullOrWhiteSpace(clientApiKey);
        ArgumentNullException.ThrowIfNull(plaintext);

        var headerSize = Magic.Length + 1;
        var envelope = new byte[headerSize + SaltSize + NonceSize + TagSize + plaintext.Length];
        Magic.CopyTo(envelope, 0);
        envelope[Magic.Length] = Version;

        var salt = envelope.AsSpan(headerSize, SaltSize);
        var nonce = envelope.AsSpan(headerSize + SaltSize, NonceSize);
        var tag = envelope.AsSpan(headerSize + SaltSize + NonceSize, TagSize);
        var ciphertext = envelope.AsSpan(headerSize + SaltSize + NonceSize + TagSize);
        RandomNumberGenerator.Fill(salt);
        RandomNumberGenerator.Fill(nonce);

        var scope = Encoding.UTF8.GetBytes($"Calritix.TenantScopedCloudEnvelope|{purpose}|{tenantId:D}");
        var key = HKDF.DeriveKey(HashAlgorithmName.SHA256, Encoding.UTF8.GetBytes(clientApiKey), KeySize, salt.ToArray(), scope);
        try
        {
            var associatedData = new byte[headerSize + scope.Length];
            envelope.AsSpan(0, headerSize).CopyTo(associatedData);
            scope.CopyTo(associatedData, headerSize);

            using var aes = new AesGcm(key, TagSize);
            aes.Encrypt(nonce, plaintext, ciphertext, tag, associatedData);
        }
        finally
        {
            CryptographicOperations.ZeroMemory(key);
        }

        return envelope;
=======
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
>>>>>>> main
    }
}

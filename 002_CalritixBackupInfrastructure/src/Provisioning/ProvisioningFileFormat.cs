using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Calritix.Backup.Infrastructure.Provisioning;

/// <summary>
/// The one format of calritix-provisioning.enc, shared by the console that writes it
/// (ProvisioningEncrypterService) and the reader: the settings as web-style JSON, encrypted with
/// AES-GCM under the product's master key (Base64), kept as a small JSON envelope of Base64 fields.
/// </summary>
public static class ProvisioningFileFormat
{
    public const string FileName = "calritix-provisioning.enc";

    private const int CurrentVersion = 1;
    private const int NonceSize = 12;
    private const int TagSize = 16;

    private static readonly JsonSerializerOptions EnvelopeOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Web defaults: camelCase names when written, any case when read.
    /// </summary>
    public static JsonSerializerOptions SerializerOptions { get; } = new(JsonSerializerDefaults.Web);

    public static string Encrypt(string settingsJson, string masterKeyBase64)
    {
        ArgumentNullException.ThrowIfNull(settingsJson);

        var plaintext = Encoding.UTF8.GetBytes(settingsJson);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var cipherText = new byte[plaintext.Length];
        var tag = new byte[TagSize];
        using (var aes = new AesGcm(ReadKey(masterKeyBase64), TagSize))
        {
            aes.Encrypt(nonce, plaintext, cipherText, tag);
        }

        return JsonSerializer.Serialize(
            new Envelope(CurrentVersion, Convert.ToBase64String(nonce), Convert.ToBase64String(tag), Convert.ToBase64String(cipherText)),
            EnvelopeOptions);
    }

    /// <summary>
    /// Throws (CryptographicException, FormatException or JsonException) when the content is not an
    /// envelope of this format or does not open with the key.
    /// </summary>
    public static string Decrypt(string fileContent, string masterKeyBase64)
    {
        ArgumentNullException.ThrowIfNull(fileContent);

        var envelope = JsonSerializer.Deserialize<Envelope>(fileContent, EnvelopeOptions);
        if (envelope is null || envelope.Version != CurrentVersion
            || envelope.Nonce is null || envelope.Tag is null || envelope.CipherText is null)
        {
            throw new CryptographicException("Provizyon dosyası tanınmayan bir biçimde.");
        }

        var cipherText = Convert.FromBase64String(envelope.CipherText);
        var plaintext = new byte[cipherText.Length];
        using (var aes = new AesGcm(ReadKey(masterKeyBase64), TagSize))
        {
            aes.Decrypt(Convert.FromBase64String(envelope.Nonce), cipherText, Convert.FromBase64String(envelope.Tag), plaintext);
        }

        return Encoding.UTF8.GetString(plaintext);
    }

    private static byte[] ReadKey(string masterKeyBase64)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(masterKeyBase64);
        return Convert.FromBase64String(masterKeyBase64.Trim());
    }

    private sealed record Envelope(int Version, string? Nonce, string? Tag, string? CipherText);
}

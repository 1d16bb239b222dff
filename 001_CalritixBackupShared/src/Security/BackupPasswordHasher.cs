/*
 * Hashes and checks the unlock password with PBKDF2 over HMAC-SHA256. Hash draws a random 16-byte
 * salt, derives 32 bytes over 210,000 iterations and returns both as Base64. Verify repeats the
 * derivation with the stored salt. The iteration count is not stored, so changing it makes every
 * existing hash fail Verify.
 */
using System.Security.Cryptography;
using System.Text;
using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Shared.Security;

public static class BackupPasswordHasher
{
    private const int SaltSize = 16;
    private const int HashSize = 32;
    private const int Iterations = 210_000;

    public static bool IsConfigured(SecurityPasswordOptions options)
    {
        // A null options object or a blank Hash counts as unset, and Salt is not checked here.
        return !string.IsNullOrWhiteSpace(options?.Hash);
    }

    public static SecurityPasswordOptions Hash(string password)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(password),
            salt,
            Iterations,
            HashAlgorithmName.SHA256,
            HashSize);

        // Base64 turns the 16 salt bytes into 24 characters and the 32 hash bytes into 44.
        return new SecurityPasswordOptions
        {
            Salt = Convert.ToBase64String(salt),
            Hash = Convert.ToBase64String(hash)
        };
    }

    public static bool Verify(string password, SecurityPasswordOptions options)
    {
        if (string.IsNullOrEmpty(password) || !IsConfigured(options))
        {
            return false;
        }

        try
        {
            byte[] salt = Convert.FromBase64String(options.Salt);
            byte[] expectedHash = Convert.FromBase64String(options.Hash);
            // Deriving expectedHash.Length bytes makes the two arrays the same size whatever
            // length was stored.
            byte[] actualHash = Rfc2898DeriveBytes.Pbkdf2(
                Encoding.UTF8.GetBytes(password),
                salt,
                Iterations,
                HashAlgorithmName.SHA256,
                expectedHash.Length);

            // The comparison takes the same time wherever the arrays first differ.
            return CryptographicOperations.FixedTimeEquals(actualHash, expectedHash);
        }
        catch (FormatException)
        {
            // Salt or hash text that is not valid Base64 makes the check fail instead of throwing.
            return false;
        }
    }
}

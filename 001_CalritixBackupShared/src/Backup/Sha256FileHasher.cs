/*
 * Computes a file's SHA-256 as lowercase hex by streaming it asynchronously, and checks a file
 * against an expected hash, where a missing expectation counts as a match.
 */
using System.IO;
using System.Security.Cryptography;

namespace Calritix.Backup.Shared.Backup;

public static class Sha256FileHasher
{
    private const int BufferSize = 81_920;

    public static async Task<string> ComputeHashAsync(string filePath, CancellationToken cancellationToken = default)
    {
        await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, BufferSize, useAsync: true);
        var hashBytes = await SHA256.HashDataAsync(stream, cancellationToken).ConfigureAwait(false);
        return Convert.ToHexStringLower(hashBytes);
    }

    public static async Task<bool> MatchesAsync(string filePath, string? expectedHashHex, CancellationToken cancellationToken = default)
    {
        // A null, empty or whitespace expected hash is a match without opening the file, so
        // entries with no recorded hash pass.
        if (string.IsNullOrWhiteSpace(expectedHashHex))
        {
            return true;
        }

        var actualHashHex = await ComputeHashAsync(filePath, cancellationToken).ConfigureAwait(false);
        // Ignoring case lets uppercase stored hashes match the lowercase output of
        // ComputeHashAsync.
        return string.Equals(actualHashHex, expectedHashHex, StringComparison.OrdinalIgnoreCase);
    }
}

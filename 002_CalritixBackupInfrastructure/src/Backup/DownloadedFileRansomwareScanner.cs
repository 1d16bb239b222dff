/*
 * Checks a downloaded backup file for signs of ransomware and returns whether it is flagged,
 * together with readable reasons. A zip file is checked only by comparing its entry extensions
 * with a configured blacklist. Any other file is checked only by the byte entropy of a sample,
 * which TryComputeEntropy supplies. A missing file, or both checks switched off, gives an
 * unflagged result with no reasons. All work runs synchronously and is returned as an already
 * completed task.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed partial class DownloadedFileRansomwareScanner : IDownloadedFileRansomwareScanner
{
    public Task<RansomwareScanResult> ScanAsync(
        string filePath,
        RansomwareProtectionOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);

        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return Task.FromResult(new RansomwareScanResult(false, Array.Empty<string>()));
        }

        if (!options.ExtensionBlacklistEnabled && !options.EntropyAnomalyEnabled)
        {
            return Task.FromResult(new RansomwareScanResult(false, Array.Empty<string>()));
        }

        var reasons = new List<string>();
        // The extension picks the check. For example, "backup.ZIP" goes to the entry scan and
        // "backup.bak" goes to the entropy scan.
        var isZipFile = string.Equals(Path.GetExtension(filePath), ".zip", StringComparison.OrdinalIgnoreCase);

        if (options.ExtensionBlacklistEnabled && isZipFile)
        {
            ScanZipEntries(filePath, options, reasons);
        }

        if (options.EntropyAnomalyEnabled && !isZipFile)
        {
            ScanFileEntropy(filePath, options, reasons);
        }

        return Task.FromResult(new RansomwareScanResult(reasons.Count > 0, reasons));
    }

    private static void ScanZipEntries(string filePath, RansomwareProtectionOptions options, List<string> reasons)
    {
        // Blank entries are dropped. Entries are compared with Path.GetExtension output, which
        // keeps the leading dot, so an entry written without a dot never matches.
        var blacklist = new HashSet<string>(
            options.BlacklistedExtensions.Where(static extension => !string.IsNullOrWhiteSpace(extension)),
            StringComparer.OrdinalIgnoreCase);

        if (blacklist.Count == 0)
        {
            return;
        }

        try
        {
            // An archive that cannot be opened or read raises one of the caught exception types.
            // The scan then adds no reason and the file is not flagged on this check.
            using var archive = System.IO.Compression.ZipFile.OpenRead(filePath);
            var hits = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var entry in archive.Entries)
            {
                var extension = Path.GetExtension(entry.FullName);
                if (!string.IsNullOrEmpty(extension) && blacklist.Contains(extension))
                {
                    // Matches are counted per extension. For example, three ".xyz" entries give
                    // hits[".xyz"] = 3.
                    hits[extension] = hits.GetValueOrDefault(extension) + 1;
                }
            }

            if (hits.Count > 0)
            {
                // The most frequent extension comes first, each followed by its file count, all
                // joined into a single reason.
                var summary = string.Join(", ", hits.OrderByDescending(static hit => hit.Value)
                    .Select(static hit => $"{hit.Key} ({hit.Value} dosya)"));
                reasons.Add($"İndirilen yedek içinde bilinen ransomware uzantısı tespit edildi: {summary}");
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // Açılamayan yedek dosyası için tarama atlanır.
        }
    }

    private static void ScanFileEntropy(string filePath, RansomwareProtectionOptions options, List<string> reasons)
    {
        var extension = Path.GetExtension(filePath);
        var excludedExtensions = new HashSet<string>(
            options.EntropyExcludedExtensions.Where(static value => !string.IsNullOrWhiteSpace(value)),
            StringComparer.OrdinalIgnoreCase);
        // Files with an excluded extension skip the entropy check entirely.
        if (!string.IsNullOrEmpty(extension) && excludedExtensions.Contains(extension))
        {
            return;
        }

        // The sample is at least 256 bytes. For example, a configured 100 becomes 256, while 4096
        // stays 4096.
        var sampleBytes = Math.Max(256, options.EntropySampleBytes);
        var entropy = TryComputeEntropy(filePath, sampleBytes);
        // A null entropy means no value could be computed, and the file stays unflagged.
        if (entropy is null)
        {
            return;
        }

        // The threshold is inclusive, so a value exactly equal to EntropyHighThreshold flags the
        // file.
        if (entropy.Value >= options.EntropyHighThreshold)
        {
            reasons.Add(
                $"İndirilen dosyanın içeriği yüksek entropili (şifreli/rastgele görünen, {entropy.Value:0.00} bit/bayt, " +
                $"eşik: {options.EntropyHighThreshold:0.00}) - normalde beklenmeyen bir yapı, ransomware şifrelemesinin " +
                "izi olabilir.");
        }
    }
}

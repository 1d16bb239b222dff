using System.IO.Enumeration;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Sources;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// Looks at a file source before it is backed up, for the three signs the options can switch on:
/// files with a known ransomware extension, an unusual share of files changed since the last clean
/// scan, and an unusual share of files whose content looks encrypted. The file list is remembered
/// only after a clean scan, so a suspicious change keeps being reported until it is dealt with.
/// </summary>
public sealed class RansomwareScanner : IRansomwareScanner
{
    private readonly IRansomwareManifestStore manifestStore;

    public RansomwareScanner(IRansomwareManifestStore manifestStore)
    {
        this.manifestStore = manifestStore;
    }

    /// <summary>
    /// The files are those the backup would take: the include paths, minus the exclude patterns.
    /// Include paths that do not exist are left to the backup itself to report. With every check
    /// switched off nothing is read.
    /// </summary>
    public async Task<RansomwareScanResult> ScanAsync(
        FileSystemSourceOptions source,
        RansomwareProtectionOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(options);

        if (!options.ExtensionBlacklistEnabled && !options.ChangeRateAnomalyEnabled && !options.EntropyAnomalyEnabled)
        {
            return new RansomwareScanResult(false, Array.Empty<string>());
        }

        var files = EnumerateSourceFiles(source, cancellationToken);
        var reasons = new List<string>();

        if (options.ExtensionBlacklistEnabled)
        {
            CheckExtensions(files, options, reasons);
        }

        var currentManifest = files.ToDictionary(
            static file => file.FullName,
            static file => new RansomwareManifestEntry(file.Length, new DateTimeOffset(file.LastWriteTimeUtc)),
            StringComparer.Ordinal);
        // The file store answers null when there is no earlier manifest.
        IReadOnlyDictionary<string, RansomwareManifestEntry> previousManifest =
            (IReadOnlyDictionary<string, RansomwareManifestEntry>?)await manifestStore.LoadAsync(source.Id, cancellationToken).ConfigureAwait(false)
            ?? new Dictionary<string, RansomwareManifestEntry>();

        if (options.ChangeRateAnomalyEnabled)
        {
            CheckChangeRate(previousManifest, currentManifest, options, reasons);
        }

        if (options.EntropyAnomalyEnabled)
        {
            CheckEntropy(files, previousManifest, options, reasons, cancellationToken);
        }

        if (reasons.Count == 0)
        {
            await manifestStore.SaveAsync(source.Id, currentManifest, cancellationToken).ConfigureAwait(false);
        }

        return new RansomwareScanResult(reasons.Count > 0, reasons);
    }

    private static void CheckExtensions(IReadOnlyList<FileInfo> files, RansomwareProtectionOptions options, List<string> reasons)
    {
        // Entries are compared with Path.GetExtension output, leading dot included, as the
        // downloaded-file scanner does.
        var blacklist = new HashSet<string>(
            options.BlacklistedExtensions.Where(static extension => !string.IsNullOrWhiteSpace(extension)),
            StringComparer.OrdinalIgnoreCase);
        if (blacklist.Count == 0)
        {
            return;
        }

        var hits = files
            .Select(static file => file.Extension)
            .Where(extension => !string.IsNullOrEmpty(extension) && blacklist.Contains(extension))
            .GroupBy(static extension => extension, StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(static group => group.Count())
            .Select(static group => $"{group.Key} ({group.Count()} dosya)")
            .ToArray();
        if (hits.Length > 0)
        {
            reasons.Add($"Kaynakta bilinen ransomware uzantısı tespit edildi: {string.Join(", ", hits)}");
        }
    }

    /// <summary>
    /// The rate is the share of the previously seen files that were changed or removed since then,
    /// so both encryption in place and encryption into new names count. With no earlier scan there
    /// is nothing to compare, and the check passes.
    /// </summary>
    private static void CheckChangeRate(
        IReadOnlyDictionary<string, RansomwareManifestEntry> previousManifest,
        IReadOnlyDictionary<string, RansomwareManifestEntry> currentManifest,
        RansomwareProtectionOptions options,
        List<string> reasons)
    {
        if (previousManifest.Count == 0)
        {
            return;
        }

        var changed = previousManifest.Count(entry =>
            !currentManifest.TryGetValue(entry.Key, out var current) || current != entry.Value);
        var percent = changed * 100d / previousManifest.Count;
        // The threshold is inclusive: exactly the configured share is reported.
        if (percent >= options.ChangeRateAnomalyThresholdPercent)
        {
            reasons.Add(
                $"Son temiz taramadan bu yana dosyaların %{percent:0} kadarı değişmiş veya silinmiş ({changed}/{previousManifest.Count}, " +
                $"eşik: %{options.ChangeRateAnomalyThresholdPercent}) - toplu şifreleme (ransomware) belirtisi olabilir.");
        }
    }

    /// <summary>
    /// Samples up to EntropySampleFileLimit files, those changed since the last clean scan first and
    /// then the most recently written, skipping the excluded (naturally compressed) extensions.
    /// </summary>
    private static void CheckEntropy(
        IReadOnlyList<FileInfo> files,
        IReadOnlyDictionary<string, RansomwareManifestEntry> previousManifest,
        RansomwareProtectionOptions options,
        List<string> reasons,
        CancellationToken cancellationToken)
    {
        var excludedExtensions = new HashSet<string>(
            options.EntropyExcludedExtensions.Where(static value => !string.IsNullOrWhiteSpace(value)),
            StringComparer.OrdinalIgnoreCase);
        var candidates = files
            .Where(file => file.Length > 0 && !excludedExtensions.Contains(file.Extension))
            .OrderByDescending(file => !previousManifest.TryGetValue(file.FullName, out var previous)
                || previous != new RansomwareManifestEntry(file.Length, new DateTimeOffset(file.LastWriteTimeUtc)))
            .ThenByDescending(static file => file.LastWriteTimeUtc)
            .Take(Math.Max(0, options.EntropySampleFileLimit));

        // At least 256 bytes are sampled, as for downloaded files.
        var sampleBytes = Math.Max(256, options.EntropySampleBytes);
        var sampled = 0;
        var highEntropy = 0;
        foreach (var file in candidates)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var entropy = DownloadedFileRansomwareScanner.TryComputeEntropy(file.FullName, sampleBytes);
            if (entropy is null)
            {
                continue;
            }

            sampled++;
            if (entropy.Value >= options.EntropyHighThreshold)
            {
                highEntropy++;
            }
        }

        if (sampled == 0)
        {
            return;
        }

        var percent = highEntropy * 100d / sampled;
        if (highEntropy > 0 && percent >= options.EntropySuspiciousFileRatioPercent)
        {
            reasons.Add(
                $"İncelenen {sampled} dosyanın {highEntropy} tanesi (%{percent:0}) şifreli/rastgele görünüyor " +
                $"(eşik: {options.EntropyHighThreshold:0.00} bit/bayt, oran eşiği: %{options.EntropySuspiciousFileRatioPercent}) - " +
                "ransomware şifrelemesinin izi olabilir.");
        }
    }

    /// <summary>
    /// Entry names follow the archive builder ("folder/sub/file.txt", or the bare file name for a
    /// file include path), so exclude patterns match here as they do in the backup.
    /// </summary>
    private static IReadOnlyList<FileInfo> EnumerateSourceFiles(FileSystemSourceOptions source, CancellationToken cancellationToken)
    {
        var files = new List<FileInfo>();
        var enumerationOptions = new EnumerationOptions
        {
            RecurseSubdirectories = true,
            IgnoreInaccessible = true,
            AttributesToSkip = 0
        };

        foreach (var includePath in source.IncludePaths.Where(static path => !string.IsNullOrWhiteSpace(path)))
        {
            var fullPath = Path.GetFullPath(includePath);
            if (File.Exists(fullPath))
            {
                if (!IsExcluded(Path.GetFileName(fullPath), source.ExcludePatterns))
                {
                    files.Add(new FileInfo(fullPath));
                }

                continue;
            }

            if (!Directory.Exists(fullPath))
            {
                continue;
            }

            var rootEntryName = Path.GetFileName(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            foreach (var filePath in Directory.EnumerateFiles(fullPath, "*", enumerationOptions))
            {
                cancellationToken.ThrowIfCancellationRequested();
                var entryName = Path.Combine(rootEntryName, Path.GetRelativePath(fullPath, filePath));
                if (!IsExcluded(entryName, source.ExcludePatterns))
                {
                    files.Add(new FileInfo(filePath));
                }
            }
        }

        return files;
    }

    private static bool IsExcluded(string entryPath, IReadOnlyCollection<string> patterns)
    {
        var normalized = entryPath.Replace('\\', '/').Trim('/');
        return patterns
            .Where(static pattern => !string.IsNullOrWhiteSpace(pattern))
            .Any(pattern => FileSystemName.MatchesSimpleExpression(pattern.AsSpan(), normalized.AsSpan(), true));
    }
}

/*
 * Drives the folder ransomware scanner through its three signs, blacklisted extensions, change
 * rate against a stored file manifest and file entropy, each toggled by options, and checks the
 * single-file scanner used on downloads. The folder test relies on order: the first clean scan
 * records the baseline, suspicious scans leave it in place, and a later clean scan replaces it.
 */
using System.Security.Cryptography;
using Calritix.Backup.Infrastructure.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Tests.Shared;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Backup;

public sealed class RansomwareScannerTests
{
    [Fact]
    public async Task Each_sign_is_reported_only_when_switched_on_and_the_file_list_moves_on_only_after_a_clean_scan()
    {
        using var folder = new TempFolder();
        for (var index = 0; index < 4; index++)
        {
            // Repeated text gives four low-entropy files for the baseline.
            folder.File($"data/note{index}.txt", string.Concat(Enumerable.Repeat("kayıt satırı ", 100)));
        }

        var source = new FileSystemSourceOptions { Name = "data", IncludePaths = [Path.Combine(folder.Path, "data")], ExcludePatterns = ["*.skip"] };
        var scanner = new RansomwareScanner(new FileRansomwareManifestStore(
            Options.Create(new FileRansomwareManifestStoreOptions { DirectoryPath = folder.File("manifests/") })));
        var all = new RansomwareProtectionOptions
        {
            ExtensionBlacklistEnabled = true,
            BlacklistedExtensions = [".locked"],
            ChangeRateAnomalyEnabled = true,
            ChangeRateAnomalyThresholdPercent = 50,
            EntropyAnomalyEnabled = true,
            EntropySuspiciousFileRatioPercent = 50,
        };

        // This clean scan sets the baseline that later change-rate checks compare against.
        Assert.False((await scanner.ScanAsync(source, all)).IsSuspicious);

        // Three of the four notes are "encrypted" in place and one more is dropped with a ransom
        // extension; an excluded file with the same extension does not count.
        for (var index = 0; index < 3; index++)
        {
            // Random bytes replace three of the four notes, a 75% change against the 50%
            // threshold, and raise their entropy.
            await File.WriteAllBytesAsync(Path.Combine(folder.Path, "data", $"note{index}.txt"), RandomNumberGenerator.GetBytes(4096));
        }

        folder.File("data/readme.locked", "fidye notu");
        folder.File("data/other.locked.skip", "hariç");

        var result = await scanner.ScanAsync(source, all);
        Assert.True(result.IsSuspicious);
        // One reason per enabled sign; the extension reason comes first and counts only
        // readme.locked, since the other file matches the exclude pattern.
        Assert.Equal(3, result.Reasons.Count);
        Assert.Contains(".locked (1 dosya)", result.Reasons[0]);

        // Switched off, a sign is not looked for.
        var entropyOnly = new RansomwareProtectionOptions { EntropyAnomalyEnabled = true, EntropySuspiciousFileRatioPercent = 50 };
        // With only entropy enabled, the extension and change-rate signs add no reasons.
        Assert.Single((await scanner.ScanAsync(source, entropyOnly)).Reasons);
        var changeOnly = new RansomwareProtectionOptions { ChangeRateAnomalyEnabled = true, ChangeRateAnomalyThresholdPercent = 50 };
        // The change is still reported because the suspicious scans did not replace the recorded
        // file list.
        Assert.True((await scanner.ScanAsync(source, changeOnly)).IsSuspicious);

        // A sampled share below the ratio passes, the list is then remembered and the change is gone.
        var lenient = new RansomwareProtectionOptions { EntropyAnomalyEnabled = true, EntropySuspiciousFileRatioPercent = 90 };
        // The high-entropy share stays below 90%, so this scan is clean and, as the next line
        // shows, the current files become the new baseline.
        Assert.False((await scanner.ScanAsync(source, lenient)).IsSuspicious);
        Assert.False((await scanner.ScanAsync(source, changeOnly)).IsSuspicious);
    }

    [Fact]
    public async Task Downloaded_file_is_judged_by_its_entropy_or_for_a_zip_by_its_entry_extensions()
    {
        using var folder = new TempFolder();
        // 8 KiB of random bytes is expected to read as encrypted.
        var random = folder.File("indirilen.bak");
        await File.WriteAllBytesAsync(random, RandomNumberGenerator.GetBytes(8192));
        // Repeated SQL text has low entropy and is expected to pass.
        var text = folder.File("indirilen.sql", string.Concat(Enumerable.Repeat("INSERT INTO t VALUES (1);\n", 200)));
        var zip = folder.File("indirilen.zip");
        using (var archive = System.IO.Compression.ZipFile.Open(zip, System.IO.Compression.ZipArchiveMode.Create))
        {
            // The zip holds a single empty entry, so only its name, ending in the blacklisted
            // extension, can flag it.
            archive.CreateEntry("belgeler/rapor.docx.locked");
        }

        var scanner = new DownloadedFileRansomwareScanner();
        var options = new RansomwareProtectionOptions { EntropyAnomalyEnabled = true, ExtensionBlacklistEnabled = true, BlacklistedExtensions = [".locked"] };

        Assert.True((await scanner.ScanAsync(random, options)).IsSuspicious);
        Assert.False((await scanner.ScanAsync(text, options)).IsSuspicious);
        Assert.Contains(".locked (1 dosya)", Assert.Single((await scanner.ScanAsync(zip, options)).Reasons));
        // An empty file has nothing to measure and is expected to pass.
        Assert.False((await scanner.ScanAsync(folder.File("bos.bin", ""), options)).IsSuspicious);
    }
}

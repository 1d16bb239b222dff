/*
 * Holds settings for ransomware checks, each switched off by default, along with their thresholds,
 * sample limits and extensions to skip.
 */
namespace Calritix.Backup.Shared.Configuration;

public sealed class RansomwareProtectionOptions
{
    public bool ExtensionBlacklistEnabled { get; set; }
    public List<string> BlacklistedExtensions { get; set; } = [];
    public bool ChangeRateAnomalyEnabled { get; set; }
    public int ChangeRateAnomalyThresholdPercent { get; set; } = 30;
    public bool EntropyAnomalyEnabled { get; set; }
    public double EntropyHighThreshold { get; set; } = 7.2d;
    public int EntropySuspiciousFileRatioPercent { get; set; } = 30;
    public int EntropySampleFileLimit { get; set; } = 200;
    public int EntropySampleBytes { get; set; } = 262_144;
    /// <summary>
    /// The default list covers archive, image, video, audio, office, PDF and disk-image formats.
    /// </summary>
    public List<string> EntropyExcludedExtensions { get; set; } = [".zip", ".7z", ".rar", ".gz", ".gzip", ".bz2", ".xz", ".cab", ".jpg", ".jpeg", ".png", ".webp", ".gif", ".avif", ".mp4", ".mkv", ".avi", ".mov", ".wmv", ".mp3", ".flac", ".aac", ".docx", ".xlsx", ".pptx", ".odt", ".pdf", ".iso", ".vhd", ".vhdx"];
    public bool ScanBeforeRestoreEnabled { get; set; }
}

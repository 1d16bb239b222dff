/*
 * Holds per-source defaults; empty directories are kept and compression is on unless turned off.
 */
namespace Calritix.Backup.Shared.Configuration;

public sealed class FileSourceDefaultsOptions
{
    public bool FollowSymlinks { get; set; }
    public bool Encrypt { get; set; }
    public bool PreserveEmptyDirectories { get; set; } = true;
    public bool Compress { get; set; } = true;
}

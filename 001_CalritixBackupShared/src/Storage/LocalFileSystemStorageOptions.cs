/*
 * Settings for a local-folder target; by default a missing folder is created, and retention starts
 * null.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class LocalFileSystemStorageOptions
{
    public string DirectoryPath { get; set; } = string.Empty;

    public bool CreateDirectoryIfMissing { get; set; } = true;

    public StorageImmutabilityMode ImmutabilityMode { get; set; }

    public int? RetentionDays { get; set; }
}

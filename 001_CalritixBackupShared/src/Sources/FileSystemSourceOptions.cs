namespace Calritix.Backup.Shared.Sources;

/// <summary>
/// A set of folders and files backed up into one archive. ExcludePatterns are simple wildcards
/// matched against archive entry names. The flags default to the values of
/// FileSourceDefaultsOptions.
/// </summary>
public sealed class FileSystemSourceOptions
{
    /// <summary>
    /// Defaults to a new GUID written as 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public bool IsEnabled { get; set; } = true;

    public List<string> IncludePaths { get; set; } = [];

    public List<string> ExcludePatterns { get; set; } = [];

    public bool FollowSymlinks { get; set; }

    public bool PreserveEmptyDirectories { get; set; } = true;

    public bool Compress { get; set; } = true;

    public bool Encrypt { get; set; }
}

/*
 * Holds the settings of one file backup source: included paths, exclude patterns, symlink and
 * empty-directory handling, and compression and encryption flags.
 */
using System.Collections.Generic;

namespace Calritix.Backup.Application.Configuration;

public sealed record FileSourceDetail(
    string Id,
    string Name,
    bool IsEnabled,
    IReadOnlyCollection<string> IncludePaths,
    IReadOnlyCollection<string> ExcludePatterns,
    bool FollowSymlinks,
    bool PreserveEmptyDirectories,
    bool Compress,
    bool Encrypt);

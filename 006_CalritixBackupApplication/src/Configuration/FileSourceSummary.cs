/*
 * Summary counts and flags describing one file source's configuration.
 */
namespace Calritix.Backup.Application.Configuration;

public sealed record FileSourceSummary(
    string Id,
    string Name,
    bool IsEnabled,
    int IncludePathCount,
    int ExcludePatternCount,
    bool Compress,
    bool Encrypt);

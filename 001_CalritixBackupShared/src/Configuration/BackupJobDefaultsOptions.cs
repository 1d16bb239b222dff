/*
 * Default job limits: one concurrent run, parallelism four, thirty-day retention.
 */
namespace Calritix.Backup.Shared.Configuration;

public sealed class BackupJobDefaultsOptions
{
    public int MaxConcurrentRuns { get; set; } = 1;

    public int MaxParallelism { get; set; } = 4;

    public int RetentionDays { get; set; } = 30;
}

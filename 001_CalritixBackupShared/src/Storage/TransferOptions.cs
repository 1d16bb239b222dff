/*
 * Upload tuning for a target: four parallel transfers, 64 MB parts, five retries ten seconds
 * apart, a 300-second timeout and chunked upload on.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class TransferOptions
{
    public int MaxParallelism { get; set; } = 4;

    public int MultipartSizeMegabytes { get; set; } = 64;

    public int RetryCount { get; set; } = 5;

    public int RetryDelaySeconds { get; set; } = 10;

    public int TimeoutSeconds { get; set; } = 300;

    public bool UseChunkedUpload { get; set; } = true;
}

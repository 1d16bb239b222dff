namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// S3-compatible storage the clients upload to; the sizes are in megabytes. The defaults are the
/// settings screen's first-run values, shown while nothing has been saved yet.
/// </summary>
public sealed record ProvisioningStorageSettings
{
    public bool Enabled { get; init; } = true;

    public string BucketName { get; init; } = "chrono-backup";

    public string Endpoint { get; init; } = string.Empty;

    public string AccessKey { get; init; } = string.Empty;

    public string SecretKey { get; init; } = string.Empty;

    public bool UseSsl { get; init; } = true;

    public int ChunkedUploadThresholdMb { get; init; } = 100;

    public int MultipartChunkSizeMb { get; init; } = 64;

    public int ParallelUploadCount { get; init; } = 2;
}

namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// S3-compatible storage the clients upload to; the sizes are in megabytes.
/// </summary>
public sealed record ProvisioningStorageSettings
{
    public bool Enabled { get; init; }

    public string BucketName { get; init; } = string.Empty;

    public string Endpoint { get; init; } = string.Empty;

    public string AccessKey { get; init; } = string.Empty;

    public string SecretKey { get; init; } = string.Empty;

    public bool UseSsl { get; init; }

    public int ChunkedUploadThresholdMb { get; init; }

    public int MultipartChunkSizeMb { get; init; }

    public int ParallelUploadCount { get; init; }
}

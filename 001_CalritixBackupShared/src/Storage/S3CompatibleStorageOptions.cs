namespace Calritix.Backup.Shared.Storage;

/// <summary>
/// By default a bucket uses compliance object lock with 365-day retention. Connections use HTTPS
/// and path-style addressing, which puts the bucket name in the URL path.
/// </summary>
public sealed class S3CompatibleStorageOptions
{
    public string EndpointUrl { get; set; } = string.Empty;

    public string Region { get; set; } = string.Empty;

    public string BucketName { get; set; } = string.Empty;

    public string AccessKey { get; set; } = string.Empty;

    public string SecretKey { get; set; } = string.Empty;

    public bool UseHttps { get; set; } = true;

    public bool UsePathStyle { get; set; } = true;

    public StorageImmutabilityMode ImmutabilityMode { get; set; } =
        StorageImmutabilityMode.ComplianceObjectLock;

    public int? RetentionDays { get; set; } = 365;
}

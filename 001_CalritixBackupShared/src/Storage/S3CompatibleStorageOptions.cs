/*
 * Settings for an S3-style bucket: endpoint, region, bucket, key prefix and access keys, with SSL
 * and path-style addressing on by default.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class S3CompatibleStorageOptions
{
    public string ServiceUrl { get; set; } = string.Empty;

    public string Region { get; set; } = string.Empty;

    public string BucketName { get; set; } = string.Empty;

    /// <summary>Key prefix inside the bucket; empty means the bucket root.</summary>
    public string Prefix { get; set; } = string.Empty;

    public string AccessKeyId { get; set; } = string.Empty;

    public string SecretAccessKey { get; set; } = string.Empty;

    public bool UseSsl { get; set; } = true;

    public bool ForcePathStyle { get; set; } = true;

    /// <summary>
    /// Defaults to compliance object lock with 365 days of retention, while the local and share
    /// options start at their type defaults.
    /// </summary>
    public StorageImmutabilityMode ImmutabilityMode { get; set; } =
        StorageImmutabilityMode.ComplianceObjectLock;

    public int? RetentionDays { get; set; } = 365;
}

namespace Calritix.Backup.Shared.Storage;

/// <summary>
/// Timeout is a TimeSpan-style string, five minutes by default. Version-level immutability and
/// 365-day retention are on by default.
/// </summary>
public sealed class AzureBlobStorageOptions
{
    public string Timeout { get; set; } = "00:05:00";

    public string ConnectionString { get; set; } = string.Empty;

    public string ContainerName { get; set; } = string.Empty;

    public StorageImmutabilityMode ImmutabilityMode { get; set; } =
        StorageImmutabilityMode.VersionLevelImmutabilityPolicy;

    public int? RetentionDays { get; set; } = 365;
}

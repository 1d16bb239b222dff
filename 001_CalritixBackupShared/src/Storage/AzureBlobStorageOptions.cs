namespace Calritix.Backup.Shared.Storage;

/// <summary>
/// Timeout is a TimeSpan-style string, five minutes by default. Version-level immutability (an
/// unlocked policy) and 365-day retention are on by default. Without a connection string the
/// account name is used with the account key or, when there is no key, the SAS token.
/// </summary>
public sealed class AzureBlobStorageOptions
{
    public string Timeout { get; set; } = "00:05:00";

    public string ConnectionString { get; set; } = string.Empty;

    public string AccountName { get; set; } = string.Empty;

    public string? AccountKey { get; set; }

    public string? SasToken { get; set; }

    public string ContainerName { get; set; } = string.Empty;

    /// <summary>Blob name prefix inside the container; empty means the container root.</summary>
    public string BlobPrefix { get; set; } = string.Empty;

    public StorageImmutabilityMode ImmutabilityMode { get; set; } =
        StorageImmutabilityMode.Unlocked;

    public int? RetentionDays { get; set; } = 365;
}

/*
 * Pairs a storage provider with its default transfer settings and builds the built-in list of
 * those pairs. The display name and single-put size text are computed from Provider on every read,
 * so they follow any later change to it. CreateDefaults gives each provider the same retry,
 * timeout and parallelism values and varies only the multipart size.
 */
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Localization;

namespace Calritix.Backup.Shared.Configuration;

public sealed class StorageProviderTransferDefaults
{
    public StorageProviderKind Provider { get; set; }
    public TransferOptions Transfer { get; set; } = new();
    public string ProviderDisplayName => Provider.GetDisplayName();
    public string SinglePutMaxSizeText => StorageProviderChunkingLimits.DescribeMaximumSinglePutSize(Provider);

    public static List<StorageProviderTransferDefaults> CreateDefaults()
    {
        // Local helper: every entry gets 5 retries, 10 seconds between retries and a 300-second
        // timeout.
        static StorageProviderTransferDefaults Create(StorageProviderKind provider, int maxParallelism, int multipartSizeMegabytes) =>
            new()
            {
                Provider = provider,
                Transfer = new TransferOptions
                {
                    MaxParallelism = maxParallelism,
                    MultipartSizeMegabytes = multipartSizeMegabytes,
                    RetryCount = 5,
                    RetryDelaySeconds = 10,
                    TimeoutSeconds = 300
                }
            };

        // Leaves one core free but never goes below 1: an 8-core machine gets 7, and a single-core
        // machine gets 1.
        var parallelism = Math.Max(1, Environment.ProcessorCount - 1);
        // The local file system uses 32 MB parts, Azure Blob and Google Drive use 8, both OneDrive
        // kinds use 10, and every other provider uses 16.
        return [Create(StorageProviderKind.LocalFileSystem, parallelism, 32), Create(StorageProviderKind.NetworkShare, parallelism, 16), Create(StorageProviderKind.CalritixMinio, parallelism, 16), Create(StorageProviderKind.AwsS3, parallelism, 16), Create(StorageProviderKind.Wasabi, parallelism, 16), Create(StorageProviderKind.BackblazeB2, parallelism, 16), Create(StorageProviderKind.CloudflareR2, parallelism, 16), Create(StorageProviderKind.DigitalOceanSpaces, parallelism, 16), Create(StorageProviderKind.IbmCloudObjectStorage, parallelism, 16), Create(StorageProviderKind.OracleCloudObjectStorage, parallelism, 16), Create(StorageProviderKind.GenericS3Compatible, parallelism, 16), Create(StorageProviderKind.GoogleCloudStorage, parallelism, 16), Create(StorageProviderKind.AzureBlobStorage, parallelism, 8), Create(StorageProviderKind.GoogleDrive, parallelism, 8), Create(StorageProviderKind.OneDriveBusiness, parallelism, 10), Create(StorageProviderKind.OneDrivePersonal, parallelism, 10)];
    }
}

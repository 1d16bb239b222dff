namespace Calritix.Backup.Shared.Storage;

/// <summary>
/// Null means no single-request limit. An unlisted provider throws, so every new
/// StorageProviderKind member needs a case here.
/// </summary>
public static class StorageProviderChunkingLimits
{
    private const long OneMiB = 1024L * 1024L;

    public static long? GetMaximumSinglePutBytes(StorageProviderKind provider)
    {
        return provider switch
        {
            // The local and LAN volumes are not object storage APIs with a
            // single-request size limit.
            StorageProviderKind.LocalFileSystem or StorageProviderKind.NetworkShare => null,

            // S3-compatible stores and Google's recommended single-request
            // limit agree at 5 GiB.
            StorageProviderKind.AwsS3 or
            StorageProviderKind.CalritixMinio or
            StorageProviderKind.GenericS3Compatible or
            StorageProviderKind.Wasabi or
            StorageProviderKind.BackblazeB2 or
            StorageProviderKind.CloudflareR2 or
            StorageProviderKind.DigitalOceanSpaces or
            StorageProviderKind.OracleCloudObjectStorage or
            StorageProviderKind.IbmCloudObjectStorage or
            StorageProviderKind.GoogleCloudStorage => 5L * 1024L * OneMiB,

            // Microsoft's Put Blob limit is 5,000 decimal MiB, which is not
            // an integral mebibyte value: 5,242,880,000 bytes.
            StorageProviderKind.AzureBlobStorage => 5_242_880_000L,

            // Microsoft Graph uploads are kept just under 60 MiB: 59 MiB (1024 * 1024 * 59).
            StorageProviderKind.OneDriveBusiness or
            StorageProviderKind.OneDrivePersonal => 61_865_984L,

            // Google Drive has no true one-request upload for arbitrary files;
            // 256 * 1024 * 800 is its safe simple-upload entity limit.
            StorageProviderKind.GoogleDrive => 209_715_200L,

            _ => throw new InvalidOperationException(
                $"Unsupported storage provider: {provider}")
        };
    }

    /// <summary>
    /// Sizes are reported in whole MiB, using GB only for exact multiples of 1024 MiB. For example,
    /// 5 GiB is 5120 MiB and shows as "5 GB". Azure's 5000 MiB is not a multiple of 1024 and shows
    /// as "5000 MB". The 59 MiB limit shows as "59 MB".
    /// </summary>
    public static string DescribeMaximumSinglePutSize(StorageProviderKind provider)
    {
        long? maximumBytes = GetMaximumSinglePutBytes(provider);
        if (maximumBytes is null)
        {
            // A provider without a limit gets a fixed text label instead of a size.
            return "Sınırsız";
        }

        // Integer division truncates, so any byte limit that is not a whole MiB is rounded down.
        long maximumMiB = maximumBytes.Value / OneMiB;
        return maximumMiB >= 1024 && maximumMiB % 1024 == 0
            ? $"{maximumMiB / 1024} GB"
            : $"{maximumMiB} MB";
    }

}

/*
 * Keeps a fixed table of feature flags and display names for each storage provider kind, and
 * answers lookups and listings from it. S3-style entries are built by one helper that always turns
 * on S3 compatibility, parallel transfer and multipart upload, so only immutability and the
 * endpoint requirement vary between them. The other entries spell out their flags with named
 * arguments. The table is static and read-only, so it is built once and shared by every registry
 * instance.
 */
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Storage;

/// <summary>
/// Every flag defaults to false, so a record built from only a kind and a name, like the local
/// folder or network share entries, advertises no optional capability.
/// </summary>
public sealed record StorageProviderCapability(
    StorageProviderKind Provider,
    string DisplayName,
    bool IsS3Compatible = false,
    bool SupportsParallelTransfer = false,
    bool SupportsMultipartUpload = false,
    bool SupportsImmutability = false,
    bool RequiresEndpoint = false,
    bool RequiresOAuth = false);

public interface IStorageProviderCapabilityRegistry
{
    IReadOnlyCollection<StorageProviderCapability> List();

    StorageProviderCapability Get(StorageProviderKind provider);
}

public sealed class DefaultStorageProviderCapabilityRegistry : IStorageProviderCapabilityRegistry
{
    /// <summary>
    /// Each key must equal the Provider inside its record; nothing checks this, so a mismatched
    /// entry would be returned under the wrong kind.
    /// </summary>
    private static readonly IReadOnlyDictionary<StorageProviderKind, StorageProviderCapability> Capabilities =
        new Dictionary<StorageProviderKind, StorageProviderCapability>
        {
            [StorageProviderKind.LocalFileSystem] = new(StorageProviderKind.LocalFileSystem, "Yerel klasör"),
            [StorageProviderKind.NetworkShare] = new(StorageProviderKind.NetworkShare, "Ağ paylaşımı"),
            [StorageProviderKind.CalritixMinio] = CreateS3(StorageProviderKind.CalritixMinio, "Calritix Platform Yedekleme", true, true),
            [StorageProviderKind.AwsS3] = CreateS3(StorageProviderKind.AwsS3, "AWS S3", true),
            [StorageProviderKind.Wasabi] = CreateS3(StorageProviderKind.Wasabi, "Wasabi", true),
            [StorageProviderKind.BackblazeB2] = CreateS3(StorageProviderKind.BackblazeB2, "Backblaze B2", true),
            [StorageProviderKind.CloudflareR2] = CreateS3(StorageProviderKind.CloudflareR2, "Cloudflare R2", false, true),
            [StorageProviderKind.DigitalOceanSpaces] = CreateS3(StorageProviderKind.DigitalOceanSpaces, "DigitalOcean Spaces"),
            [StorageProviderKind.GenericS3Compatible] = CreateS3(StorageProviderKind.GenericS3Compatible, "Özel S3 Uyumlu", false, true),
            [StorageProviderKind.IbmCloudObjectStorage] = CreateS3(StorageProviderKind.IbmCloudObjectStorage, "IBM Cloud Object Storage", true),
            [StorageProviderKind.OracleCloudObjectStorage] = CreateS3(StorageProviderKind.OracleCloudObjectStorage, "Oracle Cloud Object Storage", false, true),
            [StorageProviderKind.GoogleCloudStorage] = CreateS3(StorageProviderKind.GoogleCloudStorage, "Google Cloud Storage", false, true),
            [StorageProviderKind.AzureBlobStorage] = new(
                StorageProviderKind.AzureBlobStorage,
                "Azure Blob Storage",
                SupportsParallelTransfer: true,
                SupportsMultipartUpload: true,
                SupportsImmutability: true),
            [StorageProviderKind.GoogleDrive] = new(
                StorageProviderKind.GoogleDrive,
                "Google Drive",
                SupportsParallelTransfer: true,
                RequiresOAuth: true),
            [StorageProviderKind.OneDriveBusiness] = new(
                StorageProviderKind.OneDriveBusiness,
                "OneDrive (Kurumsal)",
                SupportsParallelTransfer: true,
                RequiresOAuth: true),
            [StorageProviderKind.OneDrivePersonal] = new(
                StorageProviderKind.OneDrivePersonal,
                "OneDrive (Kişisel)",
                SupportsParallelTransfer: true,
                RequiresOAuth: true)
        };

    /// <summary>
    /// ToArray returns a fresh array on each call, so callers cannot change the table through it;
    /// the order follows dictionary enumeration, which callers should not rely on.
    /// </summary>
    public IReadOnlyCollection<StorageProviderCapability> List() => Capabilities.Values.ToArray();

    /// <summary>
    /// A kind with no entry in the table makes the indexer throw KeyNotFoundException instead of
    /// returning null.
    /// </summary>
    public StorageProviderCapability Get(StorageProviderKind provider) => Capabilities[provider];

    /// <summary>
    /// The two bools are positional: the third argument is immutability and the fourth is the
    /// endpoint requirement, so CreateS3(CloudflareR2, name, false, true) means no immutability but
    /// an endpoint is required.
    /// </summary>
    private static StorageProviderCapability CreateS3(
        StorageProviderKind provider,
        string displayName,
        bool supportsImmutability = false,
        bool requiresEndpoint = false) =>
        new(
            provider,
            displayName,
            IsS3Compatible: true,
            SupportsParallelTransfer: true,
            SupportsMultipartUpload: true,
            SupportsImmutability: supportsImmutability,
            RequiresEndpoint: requiresEndpoint);
}

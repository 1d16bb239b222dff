/*
 * Describes one backup destination. It keeps an options object for each kind of storage, and
 * Provider picks which one the ImmutabilityMode and RetentionDays properties read and write.
 * Local, share and Azure targets use their own objects. Google Drive and both OneDrive kinds
 * report Disabled and null and drop writes. Every other provider, including any kind not named,
 * falls through to the S3-compatible options.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class StorageTargetOptions
{
    /// <summary>
    /// A new target gets a fresh Guid in format N, which is 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");

    public string Name { get; set; } = string.Empty;

    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Set Provider before ImmutabilityMode or RetentionDays, because their setters route by its
    /// current value; an object initializer assigns properties in the order they are written.
    /// </summary>
    public StorageProviderKind Provider { get; set; }

    public bool IsProvisioningManaged { get; set; }

    public bool IsPlatformManaged { get; set; }

    public LocalFileSystemStorageOptions LocalFileSystem { get; set; } = new();

    public NetworkShareStorageOptions NetworkShare { get; set; } = new();

    public S3CompatibleStorageOptions S3Compatible { get; set; } = new();

    public AzureBlobStorageOptions AzureBlobStorage { get; set; } = new();

    public CloudDriveStorageOptions CloudDrive { get; set; } = new();

    public TransferOptions Transfer { get; set; }

    public StorageObjectKeyOptions ObjectKey { get; set; } = new();

    public StorageImmutabilityMode ImmutabilityMode
    {
        get => Provider switch
        {
            StorageProviderKind.LocalFileSystem => LocalFileSystem.ImmutabilityMode,
            StorageProviderKind.NetworkShare => NetworkShare.ImmutabilityMode,
            StorageProviderKind.AzureBlobStorage => AzureBlobStorage.ImmutabilityMode,
            StorageProviderKind.GoogleDrive => StorageImmutabilityMode.Disabled,
            StorageProviderKind.OneDriveBusiness => StorageImmutabilityMode.Disabled,
            StorageProviderKind.OneDrivePersonal => StorageImmutabilityMode.Disabled,
            _ => S3Compatible.ImmutabilityMode
        };
        set
        {
            switch (Provider)
            {
                case StorageProviderKind.LocalFileSystem:
                    LocalFileSystem.ImmutabilityMode = value;
                    break;
                case StorageProviderKind.NetworkShare:
                    NetworkShare.ImmutabilityMode = value;
                    break;
                case StorageProviderKind.AzureBlobStorage:
                    AzureBlobStorage.ImmutabilityMode = value;
                    break;
                // These kinds have no immutability settings, so a written value is discarded and
                // the getter keeps returning Disabled.
                case StorageProviderKind.GoogleDrive:
                case StorageProviderKind.OneDriveBusiness:
                case StorageProviderKind.OneDrivePersonal:
                    break;
                default:
                    // Every provider not named above, such as AwsS3 or Wasabi, stores into the
                    // shared S3-compatible options.
                    S3Compatible.ImmutabilityMode = value;
                    break;
            }
        }
    }

    /// <summary>
    /// Example: with Provider LocalFileSystem, setting RetentionDays to 30 writes
    /// LocalFileSystem.RetentionDays. Switching Provider to AwsS3 then makes this getter return
    /// S3Compatible's default of 365, and the 30 stays in the unused local options.
    /// </summary>
    public int? RetentionDays
    {
        get => Provider switch
        {
            StorageProviderKind.LocalFileSystem => LocalFileSystem.RetentionDays,
            StorageProviderKind.NetworkShare => NetworkShare.RetentionDays,
            StorageProviderKind.AzureBlobStorage => AzureBlobStorage.RetentionDays,
            StorageProviderKind.GoogleDrive => null,
            StorageProviderKind.OneDriveBusiness => null,
            StorageProviderKind.OneDrivePersonal => null,
            _ => S3Compatible.RetentionDays
        };
        set
        {
            switch (Provider)
            {
                case StorageProviderKind.LocalFileSystem:
                    LocalFileSystem.RetentionDays = value;
                    break;
                case StorageProviderKind.NetworkShare:
                    NetworkShare.RetentionDays = value;
                    break;
                case StorageProviderKind.AzureBlobStorage:
                    AzureBlobStorage.RetentionDays = value;
                    break;
                // Retention writes for these kinds are dropped as well, and the getter keeps
                // returning null.
                case StorageProviderKind.GoogleDrive:
                case StorageProviderKind.OneDriveBusiness:
                case StorageProviderKind.OneDrivePersonal:
                    break;
                default:
                    S3Compatible.RetentionDays = value;
                    break;
            }
        }
    }
}

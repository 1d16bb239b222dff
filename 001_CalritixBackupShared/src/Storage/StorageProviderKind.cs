using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Shared.Storage;

/// <summary>
/// Storage services for backup copies, numbered in blocks like the domain's StorageProvider: 0 and
/// 1 local or network, 10 to 19 S3 style, 30 Azure, 40 to 42 drive services. The numbers are
/// stored in settings, so keep existing values unchanged. CalritixMinio is the platform-managed
/// storage that the activation licence provides.
/// </summary>
public enum StorageProviderKind
{
    [Display(Name = "Yerel klasör")]
    LocalFileSystem = 0,

    [Display(Name = "Ağ paylaşımı")]
    NetworkShare = 1,

    [Display(Name = "Calritix MinIO")]
    CalritixMinio = 10,

    [Display(Name = "AWS S3")]
    AwsS3 = 11,

    [Display(Name = "Wasabi")]
    Wasabi = 12,

    [Display(Name = "Backblaze B2")]
    BackblazeB2 = 13,

    [Display(Name = "Cloudflare R2")]
    CloudflareR2 = 14,

    [Display(Name = "DigitalOcean Spaces")]
    DigitalOceanSpaces = 15,

    [Display(Name = "S3 uyumlu")]
    GenericS3Compatible = 16,

    [Display(Name = "IBM Cloud Object Storage")]
    IbmCloudObjectStorage = 17,

    [Display(Name = "Oracle Cloud Object Storage")]
    OracleCloudObjectStorage = 18,

    [Display(Name = "Google Cloud Storage")]
    GoogleCloudStorage = 19,

    [Display(Name = "Azure Blob Storage")]
    AzureBlobStorage = 30,

    [Display(Name = "Google Drive")]
    GoogleDrive = 40,

    [Display(Name = "OneDrive (Kurumsal)")]
    OneDriveBusiness = 41,

    [Display(Name = "OneDrive (Kişisel)")]
    OneDrivePersonal = 42
}

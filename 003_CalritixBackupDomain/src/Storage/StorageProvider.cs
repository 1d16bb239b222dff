/*
 * Lists where backups can be stored, each with a display name, and numbers the members in separate
 * ranges: local folder and network share from 0, object stores from 10, Azure Blob Storage at 30
 * and Google Drive and OneDrive from 40.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Domain.Storage;

public enum StorageProvider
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

    [Display(Name = "Azure Blob Storage")]
    AzureBlobStorage = 30,

    [Display(Name = "Google Drive")]
    GoogleDrive = 40,

    [Display(Name = "OneDrive")]
    OneDrive = 41
}

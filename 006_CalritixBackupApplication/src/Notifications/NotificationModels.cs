/*
 * Enums for configuration change notifications. One gives the kind of change: created, updated or
 * deleted. The other gives the entity changed: job, database source, file source or storage
 * target. Each member has a Turkish Display label.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Shared.Configuration;
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Application.Notifications;

public enum ConfigurationChangeKind
{
    [Display(Name = "Eklendi")]
    Created,

    [Display(Name = "Değiştirildi")]
    Updated,

    [Display(Name = "Kaldırıldı")]
    Deleted
}

public enum ConfigurationEntityKind
{
    [Display(Name = "Yedekleme İşi")]
    BackupJob,

    [Display(Name = "Veritabanı Kaynağı")]
    DatabaseSource,

    [Display(Name = "Dosya Kaynağı")]
    FileSource,

    [Display(Name = "Depolama Hedefi")]
    StorageTarget
}

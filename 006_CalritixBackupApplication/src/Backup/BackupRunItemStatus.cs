/*
 * States of one backup run item: waiting, backing up, uploading and retry waiting, then succeeded,
 * failed or skipped. Each member carries a Turkish Display label.
 */
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Storage;
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Application.Backup;

public enum BackupRunItemStatus
{
    [Display(Name = "Bekliyor")]
    Waiting,

    [Display(Name = "Kaynak yedekleniyor")]
    BackingUp,

    [Display(Name = "Yükleniyor")]
    Uploading,

    [Display(Name = "Tekrar deneniyor")]
    RetryWaiting,

    [Display(Name = "Başarılı")]
    Succeeded,

    [Display(Name = "Başarısız")]
    Failed,

    [Display(Name = "Atlandı")]
    Skipped
}

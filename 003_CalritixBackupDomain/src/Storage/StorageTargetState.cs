/*
 * Marks a storage target as active or passive, with Turkish display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Domain.Storage;

public enum StorageTargetState
{
    [Display(Name = "Aktif")]
    Active = 0,

    [Display(Name = "Pasif")]
    Passive = 1,
}

/*
 * Marks a backup source as active or passive, with Turkish display labels.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Domain.Sources;

public enum BackupSourceState
{
    [Display(Name = "Aktif")]
    Active = 0,

    [Display(Name = "Pasif")]
    Passive = 1,
}

using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Shared.Backup;

/// <summary>
/// Outcome of one backup copy on one storage target.
/// </summary>
public enum BackupTargetStatus
{
    [Display(Name = "Yüklendi")]
    Uploaded = 0,

    [Display(Name = "Başarısız")]
    Failed = 1
}

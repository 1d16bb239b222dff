using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Shared.Storage;

/// <summary>
/// Write protection applied to uploaded copies. Disabled (the zero value) means none. Unlocked and
/// Locked are Azure version-level immutability policies; ComplianceObjectLock is S3 object lock in
/// compliance mode; local and network targets make the file read-only for any mode other than
/// Disabled and, with WriteOnceReadMany, also deny writes and deletes.
/// </summary>
public enum StorageImmutabilityMode
{
    [Display(Name = "Kapalı")]
    Disabled = 0,

    [Display(Name = "Kilitsiz ilke")]
    Unlocked = 1,

    [Display(Name = "Kilitli ilke")]
    Locked = 2,

    [Display(Name = "Nesne kilidi (uyumluluk)")]
    ComplianceObjectLock = 3,

    [Display(Name = "Bir kez yaz, çok oku (WORM)")]
    WriteOnceReadMany = 4
}

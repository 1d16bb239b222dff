using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Storage;

/// <summary>
/// Reasons for a storage server status change
/// </summary>
public enum StorageServerStatusChangeReason
{
    /// <summary>
    /// Reactivated
    /// </summary>
    [Display(Name = "Yeniden Aktifleştirme")]
    Reactivated = 0,

    /// <summary>
    /// Maintenance Required
    /// </summary>
    [Display(Name = "Bakım Çalışması")]
    MaintenanceRequired = 1,

    /// <summary>
    /// Capacity Exhausted
    /// </summary>
    [Display(Name = "Kapasite Doldu")]
    CapacityExhausted = 2,

    /// <summary>
    /// Security Concern
    /// </summary>
    [Display(Name = "Güvenlik Endişesi")]
    SecurityConcern = 3,

    /// <summary>
    /// Decommissioned
    /// </summary>
    [Display(Name = "Hizmet Dışı Bırakıldı")]
    Decommissioned = 4,

    /// <summary>
    /// Other
    /// </summary>
    [Display(Name = "Diğer")]
    Other = 5,
}

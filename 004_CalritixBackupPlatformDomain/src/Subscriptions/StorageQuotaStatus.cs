/*
 * Storage quota state; the two over-quota members pair by name with StorageQuotaPolicy's Warn and
 * Block, and values are implicit 0 to 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

/// <summary>
/// Storage quota status
/// </summary>
public enum StorageQuotaStatus
{
    [Display(Name = "Normal")]
    WithinQuota,

    [Display(Name = "Kota Aşıldı - Uyarı")]
    OverQuotaWarning,

    [Display(Name = "Kota Aşıldı - Durduruldu")]
    OverQuotaBlocked
}

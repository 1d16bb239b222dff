/*
 * User-limit state; the two over-limit members pair by name with UserLimitPolicy's Warn and Block,
 * and values are implicit 0 to 2.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

/// <summary>
/// user limit status
/// </summary>
public enum UserLimitStatus
{
    [Display(Name = "Normal")]
    WithinLimit,

    [Display(Name = "Limit Aşıldı - Uyarı")]
    OverLimitWarning,

    [Display(Name = "Limit Aşıldı - Durduruldu")]
    OverLimitBlocked
}

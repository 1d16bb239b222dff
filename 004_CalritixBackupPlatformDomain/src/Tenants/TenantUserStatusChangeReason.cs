using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

/// <summary>
/// Reasons for a tenant user status change
/// </summary>
public enum TenantUserStatusChangeReason
{
    /// <summary>
    /// Reactivated
    /// </summary>
    [Display(Name = "Yeniden Aktifleştirme")]
    Reactivated = 0,

    /// <summary>
    /// Employment Ended / Resigned
    /// </summary>
    [Display(Name = "İşten Ayrılma")]
    EmploymentEnded = 1,

    /// <summary>
    /// Security Concern
    /// </summary>
    [Display(Name = "Güvenlik Endişesi")]
    SecurityConcern = 2,

    /// <summary>
    /// User limit seat count exceeded
    /// </summary>
    [Display(Name = "Koltuk/Kota Sınırı Aşıldı")]
    SeatLimitExceeded = 3,

    /// <summary>
    /// Temporarily Suspended
    /// </summary>
    [Display(Name = "Geçici Askıya Alma")]
    TemporarySuspension = 4,

    /// <summary>
    /// Other
    /// </summary>
    [Display(Name = "Diğer")]
    Other = 5,

    /// <summary>
    /// Suspended by legal/regulatory authority order (court order, regulatory ban, enforcement action).
    /// </summary>
    [Display(Name = "Yasal/Resmi Merci Kararı")]
    LegalOrRegulatoryOrder = 6
}

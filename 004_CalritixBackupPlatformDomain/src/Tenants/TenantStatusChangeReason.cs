using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

/// <summary>
/// Reasons for a tenant status change
/// </summary>
public enum TenantStatusChangeReason
{
    /// <summary>
    /// Payment Overdue
    /// </summary>
    [Display(Name = "Ödeme Gecikmesi")]
    PaymentOverdue,

    /// <summary>
    /// Contract Ended or Terminated
    /// </summary>
    [Display(Name = "Sözleşme Feshi")]
    ContractEnded,

    /// <summary>
    /// Temporarily Suspended
    /// </summary>
    [Display(Name = "Geçici Askıya Alma")]
    TemporarySuspension,

    /// <summary>
    /// Other
    /// </summary>
    [Display(Name = "Diğer")]
    Other,

    /// <summary>
    /// Reactivated (status changed back to Active)
    /// </summary>
    [Display(Name = "Yeniden Aktifleştirme")]
    Reactivated,

    /// <summary>
    /// Suspended by legal/regulatory authority order (ban, investigation order, court order).
    /// </summary>
    [Display(Name = "Yasal/Resmi Merci Kararı")]
    LegalOrRegulatoryOrder
}

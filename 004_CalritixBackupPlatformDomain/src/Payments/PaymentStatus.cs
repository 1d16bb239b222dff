using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Payments;

/// <summary>
/// Payment status for invoices and payment records
/// </summary>
public enum PaymentStatus
{
    /// <summary>
    /// Payment is pending
    /// </summary>
    [Display(Name = "Beklemede")]
    Pending = 0,

    /// <summary>
    /// Payment has been received
    /// </summary>
    [Display(Name = "Ödendi")]
    Paid = 1,

    /// <summary>
    /// Payment is overdue
    /// </summary>
    [Display(Name = "Gecikti")]
    Overdue = 2,

    /// <summary>
    /// Payment has been refunded
    /// </summary>
    [Display(Name = "İade Edildi")]
    Refunded = 3,

    /// <summary>
    /// Payment has been cancelled
    /// </summary>
    [Display(Name = "İptal Edildi")]
    Cancelled = 4,

    /// <summary>
    /// Payment has been rejected
    /// </summary>
    [Display(Name = "Reddedildi")]
    Rejected = 5
}

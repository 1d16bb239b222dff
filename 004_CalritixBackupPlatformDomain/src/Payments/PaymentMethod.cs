using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Payments;

/// <summary>
/// Payment methods available in the system
/// </summary>
public enum PaymentMethod
{
    /// <summary>
    /// Cash payment
    /// </summary>
    [Display(Name = "Nakit")]
    Cash = 0,

    /// <summary>
    /// Bank transfer (Havale/EFT)
    /// </summary>
    [Display(Name = "Havale/EFT")]
    BankTransfer = 1,

    /// <summary>
    /// Credit card payment
    /// </summary>
    [Display(Name = "Kredi Kartı")]
    CreditCard = 2,

    /// <summary>
    /// Online payment gateway
    /// </summary>
    [Display(Name = "Online Ödeme")]
    OnlinePayment = 3,

    /// <summary>
    /// Other payment methods
    /// </summary>
    [Display(Name = "Diğer")]
    Other = 4
}

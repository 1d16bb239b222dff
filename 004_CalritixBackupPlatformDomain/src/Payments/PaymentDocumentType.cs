/*
 * Kinds of payment document, each with an explicit integer value and a Turkish display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Payments;

/// <summary>
/// ödeme belgesi türü (Bölüm 4.13.2)
/// </summary>
public enum PaymentDocumentType
{
    [Display(Name = "Dekont")] Receipt = 0,

    [Display(Name = "Fatura")] Invoice = 1,

    [Display(Name = "Makbuz")] Voucher = 2,

    /// <summary>
    /// Catch-all for documents that match none of the three kinds above.
    /// </summary>
    [Display(Name = "Diğer")] Other = 3
}

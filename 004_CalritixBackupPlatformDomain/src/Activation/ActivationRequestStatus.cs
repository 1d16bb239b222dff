using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Activation;

/// <summary>
/// aktivasyon talebinin süreç durumu; normal akış: Requested → PendingApproval → Approved → Issued → Delivered;
/// yan dallar: Rejected (reddedilmiş), AwaitingClientOtp (kiracı eylemi onaya bağlı)
/// </summary>
public enum ActivationRequestStatus
{
    /// <summary>
    /// The numbers do not follow the flow order: Rejected is 3 and AwaitingClientOtp is 6. Sort by
    /// flow, not by value.
    /// </summary>
    [Display(Name = "Talep Edildi")] Requested = 0,
    [Display(Name = "Onay Bekliyor")] PendingApproval = 1,
    [Display(Name = "Onaylandı")] Approved = 2,
    [Display(Name = "Reddedildi")] Rejected = 3,
    [Display(Name = "Üretildi")] Issued = 4,
    [Display(Name = "İletildi")] Delivered = 5,
    [Display(Name = "Kiracı OTP Onayı Bekliyor")] AwaitingClientOtp = 6
}

using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Notifications;

/// <summary>
/// teslimat denemesinin teknik sonucu
/// </summary>
public enum NotificationDeliveryStatus
{
    /// <summary>
    /// Records only the technical sending result, not whether the recipient read the message.
    /// </summary>
    [Display(Name = "Gönderildi")] Sent = 0,

    [Display(Name = "Başarısız")] Failed = 1
}

/*
 * Delivery channels for notifications, each with an explicit integer value and a display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Notifications;

/// <summary>
/// kanal anahtarı (Bölüm 9.1)
/// </summary>
public enum NotificationChannel
{
    [Display(Name = "E-posta")] Email = 0,
    [Display(Name = "SMS")] Sms = 1,
    [Display(Name = "WhatsApp")] WhatsApp = 2
}

namespace Calritix.Backup.Shared.Notifications;

/// <summary>
/// Channels a notification can go out on; same numbering as the platform domain's channels.
/// </summary>
public enum NotificationChannel
{
    Email = 0,
    Sms = 1,
    WhatsApp = 2
}

/*
 * Immutable record for one outgoing notification, compared by value across all five fields.
 */
namespace Calritix.Backup.Shared.Notifications;

public sealed record NotificationMessage(
    NotificationChannel Channel,
    string Recipient,
    string Subject,
    string Body,
    string EventType);

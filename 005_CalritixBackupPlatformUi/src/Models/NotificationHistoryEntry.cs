/*
 * Holds the event, channel, send time and success flag that a notification history detail sheet
 * displays.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>Notification history detail sheet input.</summary>
public sealed class NotificationHistoryEntry
{
    public required string EventText { get; init; }

    public required string ChannelText { get; init; }

    public DateTimeOffset SentAtUtc { get; init; }

    public bool WasSuccessful { get; init; }
}

/*
 * Records one delivery attempt of a notification as an audit entry. It holds the channel, event
 * key, optional tenant and recipient, and send time, all fixed at creation. Record always starts
 * an entry as Sent. MarkFailed is the only later change, switching the status to Failed and
 * storing a reason.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Notifications;

/// <summary>
/// Bir bildirim kanalı teslim denemesinin iz kaydı (SP04/DS04).
/// Hassas/kullanıcı içeriği saklanmaz - yalnızca kanal, olay anahtarı, durum,
/// başarısızlık nedeni ve kiracı/kullanıcı kimlikleri.
/// </summary>
public sealed class NotificationHistoryEntry : Entity<NotificationHistoryEntryId>
{
    /// <summary>
    /// The tenant and the recipient are both nullable, so an entry can exist without either.
    /// </summary>
    private NotificationHistoryEntry(
        NotificationHistoryEntryId id,
        TenantId? tenantId,
        NotificationChannel channel,
        Guid? recipientPlatformUserId,
        string eventKey,
        NotificationDeliveryStatus status,
        string? failureReason,
        DateTimeOffset sentAtUtc)
        : base(id)
    {
        TenantId = tenantId;
        Channel = channel;
        RecipientPlatformUserId = recipientPlatformUserId;
        EventKey = eventKey;
        Status = status;
        FailureReason = failureReason;
        SentAtUtc = sentAtUtc;
    }

    public TenantId? TenantId { get; }
    public NotificationChannel Channel { get; }
    public Guid? RecipientPlatformUserId { get; }
    public string EventKey { get; }
    public NotificationDeliveryStatus Status { get; private set; }
    public string? FailureReason { get; private set; }
    public DateTimeOffset SentAtUtc { get; }

    /// <summary>
    /// The status is fixed to Sent and the failure reason to null here, so a failure can only be
    /// recorded afterwards through MarkFailed.
    /// </summary>
    public static NotificationHistoryEntry Record(
        TenantId? tenantId,
        NotificationChannel channel,
        Guid? recipientPlatformUserId,
        string eventKey,
        DateTimeOffset sentAtUtc) =>
        new(
            NotificationHistoryEntryId.New(),
            tenantId,
            channel,
            recipientPlatformUserId,
            Guard.NotEmpty(eventKey, nameof(eventKey)),
            NotificationDeliveryStatus.Sent,
            failureReason: null,
            sentAtUtc);

    /// <summary>
    /// The reason is validated before the status changes, so a rejected reason leaves the entry
    /// Sent. There is no status check, so calling this again on a failed entry replaces the reason.
    /// </summary>
    public void MarkFailed(string reason)
    {
        FailureReason = Guard.NotEmpty(reason, nameof(reason));
        Status = NotificationDeliveryStatus.Failed;
    }
}

/// <summary>
/// Wraps a Guid. New draws a random Guid, and ToString prints its text.
/// </summary>
public readonly record struct NotificationHistoryEntryId(Guid Value)
{
    public static NotificationHistoryEntryId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

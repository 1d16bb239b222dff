namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>Platform yöneticisinin planlanmış bakımlar grid'indeki satır.</summary>
public sealed class PlatformMaintenancePlanRow
{
    public required string PlanId { get; init; }

    public required string Title { get; init; }

    public string? Description { get; init; }

    public required DateTimeOffset ScheduledAtUtc { get; init; }

    public required bool IsCancelled { get; init; }

    public DateTimeOffset? CancelledAtUtc { get; init; }

    public DateTimeOffset? NotificationSentAtUtc { get; init; }

    public DateTimeOffset CreatedAtUtc { get; init; }

    public string ScheduledAtDisplay => this.ScheduledAtUtc.LocalDateTime.ToString("g");

    /// <summary>
    /// Cancellation wins: a cancelled plan shows "İptal Edildi" even if its notification already
    /// went out.
    /// </summary>
    public string StatusDisplay =>
        this.IsCancelled ? "İptal Edildi" :
        this.NotificationSentAtUtc.HasValue ? "Bildirim Gönderildi" : "Planlandı";

    /// <summary>
    /// Shows "-" until a notification time is recorded.
    /// </summary>
    public string NotificationSentDisplay =>
        this.NotificationSentAtUtc?.LocalDateTime.ToString("g") ?? "-";

    /// <summary>
    /// Planlı bakım edit edilebilir: iptal edilmemiş VE bildirim henüz gitmemiş.
    /// </summary>
    public bool CanEdit => !this.IsCancelled && !this.NotificationSentAtUtc.HasValue;

    /// <summary>
    /// Cancelling stays allowed after the notification is sent, unlike CanEdit.
    /// </summary>
    public bool CanCancel => !this.IsCancelled;

    /// <summary>
    /// "Bildirimi şimdi gönder": a live plan can always send (already notified users are skipped);
    /// a cancelled plan only sends its cancellation notice to tenants that were notified before.
    /// </summary>
    public bool CanSendNotification => !this.IsCancelled || this.NotificationSentAtUtc.HasValue;
}

/*
 * Display row for a job that moves a subscription's data from one storage server to another. Its
 * raw Status string drives the Turkish status label and the CanCancel and CanSendNotification
 * flags, so those strings must match the values supplied to the row exactly. Timestamps are held
 * in UTC and shown in local time.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class StorageMigrationJobRow
{
    public required string JobId { get; init; }

    public required string TenantTitle { get; init; }

    public required string ProductName { get; init; }

    public required string SubscriptionId { get; init; }

    public required string SourceStorageServerName { get; init; }

    public required string DestinationStorageServerName { get; init; }

    public required DateTimeOffset ScheduledStartAtUtc { get; init; }

    public required string Status { get; init; }

    public int? TotalObjectCount { get; init; }

    public int CopiedObjectCount { get; init; }

    public int? OldDataDeletedObjectCount { get; init; }

    public string? ErrorMessage { get; init; }

    public DateTimeOffset CreatedAtUtc { get; init; }

    public DateTimeOffset? StartedAtUtc { get; init; }

    public DateTimeOffset? FinishedAtUtc { get; init; }

    public DateTimeOffset? NotificationSentAtUtc { get; init; }

    /// <summary>
    /// The g format gives the current culture's short date and time.
    /// </summary>
    public string ScheduledStartAtDisplay => ScheduledStartAtUtc.LocalDateTime.ToString("g");

    /// <summary>
    /// An unknown status value passes through as raw text.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        "Scheduled"         => "Planlandı",
        "CopyInProgress"    => "Kopyalanıyor",
        "DeletingOldData"   => "Eski Veri Siliniyor",
        "Completed"         => "Tamamlandı",
        "Failed"            => "Başarısız",
        "Cancelled"         => "İptal Edildi",
        _                   => Status
    };

    /// <summary>
    /// Example: 40 copied of 100 shows 40 / 100; with no known total only the copied count, 40, is
    /// shown in invariant culture.
    /// </summary>
    public string ProgressDisplay =>
        TotalObjectCount is { } total
            ? $"{CopiedObjectCount} / {total}"
            : CopiedObjectCount.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public string NotificationSentDisplay =>
        NotificationSentAtUtc?.LocalDateTime.ToString("g") ?? "-";

    /// <summary>
    /// Only a job still in Scheduled can be cancelled; the comparison is case-sensitive.
    /// </summary>
    public bool CanCancel => Status == "Scheduled";

    /// <summary>
    /// A scheduled job can notify now (already notified users are skipped); a cancelled job only
    /// sends its cancellation notice when a notification went out before.
    /// </summary>
    public bool CanSendNotification =>
        Status == "Scheduled" || (Status == "Cancelled" && NotificationSentAtUtc.HasValue);
}

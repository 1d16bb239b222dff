/*
 * A row for a notification history grid, where display properties work out the local time text, a
 * Turkish status label and success from the raw status string.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform yöneticisinin bildirim geçmişi ekranındaki satır modeli.
/// </summary>
public sealed class NotificationHistoryRow
{
    public required string TenantTitle { get; init; }

    public required string NoticeType { get; init; }

    public required string Status { get; init; }

    public string? FailureReason { get; init; }

    public required DateTimeOffset SentAtUtc { get; init; }

    public string SentAtDisplay => this.SentAtUtc.LocalDateTime.ToString("g");

    /// <summary>
    /// Unknown status strings pass through unchanged, so new values still show instead of a blank
    /// cell.
    /// </summary>
    public string StatusDisplay => this.Status switch
    {
        "Sent" => "Gönderildi",
        "Failed" => "Başarısız",
        _ => this.Status,
    };

    public bool WasSuccessful => this.Status == "Sent";
}

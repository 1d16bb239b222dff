/*
 * Grid row for a subscription awaiting deletion, deriving local-date texts, days past the deletion
 * deadline and whether a storage server is assigned.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class SubscriptionPendingDeletionRow
{
    public required string SubscriptionId { get; init; }
    public required string TenantId { get; init; }
    public required string TenantTitle { get; init; }
    public required string ProductId { get; init; }
    public required string ProductName { get; init; }
    public DateTimeOffset? EndDate { get; init; }
    public required DateTimeOffset DeletionDeadlineUtc { get; init; }
    public string? AssignedStorageServerId { get; init; }
    public string? AssignedStorageServerName { get; init; }

    public string EndDateDisplay => EndDate.HasValue ? EndDate.Value.LocalDateTime.ToString("dd.MM.yyyy") : "-";
    public string DeletionDeadlineDisplay => DeletionDeadlineUtc.LocalDateTime.ToString("dd.MM.yyyy");
    /// <summary>
    /// Whole days since the deadline, clamped at zero: a deadline 3.5 days ago gives 3, and a
    /// future deadline gives 0.
    /// </summary>
    public int DaysOverdue => Math.Max(0, (DateTimeOffset.UtcNow - DeletionDeadlineUtc).Days);
    public string AssignedStorageServerDisplay => AssignedStorageServerName ?? "-";
    /// <summary>
    /// Only the server id decides this, so a name without an id still counts as no storage data.
    /// </summary>
    public bool HasStorageData => AssignedStorageServerId is not null;
}

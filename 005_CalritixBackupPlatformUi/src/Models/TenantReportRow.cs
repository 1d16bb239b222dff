/*
 * Carries one tenant report row as init-only data. The Display properties format the raw numbers
 * and dates for the grid.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Tenant raporu satırı — abonelik/depolama/vade/kullanıcı/tahsilat özetini taşır.
/// </summary>
public sealed class TenantReportRow
{
    public required string TenantId { get; init; }

    public required string Title { get; init; }

    public required string StatusText { get; init; }

    public required string RegionDisplay { get; init; }

    public string? RegionId { get; init; }

    public int ActiveSubscriptionCount { get; init; }

    public required string ProductNamesDisplay { get; init; }

    public required IReadOnlyList<string> ActiveProductIds { get; init; }

    public double TotalStorageUsedGb { get; init; }

    /// <summary>
    /// Uses one decimal in the current culture, so 12.345 shows as "12.3 GB" or "12,3 GB".
    /// </summary>
    public string TotalStorageUsedDisplay => $"{TotalStorageUsedGb:N1} GB";

    public DateTimeOffset? NearestRenewalDate { get; init; }

    /// <summary>
    /// Converted to local time before the date is formatted. A missing date shows "-".
    /// </summary>
    public string NearestRenewalDateDisplay => NearestRenewalDate?.LocalDateTime.ToString("dd.MM.yyyy") ?? "-";

    public int UserCount { get; init; }

    public int MaxUsers { get; init; }

    /// <summary>
    /// For example, 7 users out of a limit of 10 shows "7 / 10".
    /// </summary>
    public string UserLimitDisplay => $"{UserCount} / {MaxUsers}";

    public int OverduePaymentCount { get; init; }

    public required string OverdueAmountDisplay { get; init; }
}

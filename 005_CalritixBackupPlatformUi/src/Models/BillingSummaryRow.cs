/*
 * Per-tenant billing summary row with subscription counts, product names, nearest renewal and
 * overdue payments, plus a formatted renewal date.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class BillingSummaryRow
{
    public required string TenantId { get; init; }
    public required string TenantTitle { get; init; }
    public int ActiveSubscriptionCount { get; init; }
    /// <summary>
    /// Defaults to an empty array, so readers get an empty list rather than null when it is not
    /// set.
    /// </summary>
    public IReadOnlyList<string> ActiveProductIds { get; init; } = Array.Empty<string>();
    public required string ProductNamesDisplay { get; init; }
    public DateTimeOffset? NearestRenewalDate { get; init; }
    public int OverduePaymentCount { get; init; }
    public required string OverdueAmountDisplay { get; init; }

    /// <summary>
    /// Shows "-" when there is no renewal date; otherwise converts to local time first, so near
    /// midnight the shown day can differ from the UTC day.
    /// </summary>
    public string NearestRenewalDateDisplay =>
        NearestRenewalDate.HasValue
            ? NearestRenewalDate.Value.LocalDateTime.ToString("dd.MM.yyyy")
            : "-";
}

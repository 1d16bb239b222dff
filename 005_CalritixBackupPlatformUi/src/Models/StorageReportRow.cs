/*
 * Capacity report row for one storage server; byte counts are converted to binary gigabytes for
 * display.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class StorageReportRow
{
    public required string StorageServerId { get; init; }

    public required string Name { get; init; }

    public required string RegionDisplay { get; init; }

    public string? RegionId { get; init; }

    public long TotalCapacityBytes { get; init; }

    public long UsedCapacityBytes { get; init; }

    /// <summary>
    /// Divides by 1024 three times, so 1,073,741,824 bytes is 1 GB.
    /// </summary>
    public double TotalCapacityGb => TotalCapacityBytes / 1024.0 / 1024.0 / 1024.0;

    public double UsedCapacityGb => UsedCapacityBytes / 1024.0 / 1024.0 / 1024.0;

    public string CapacityDisplay => $"{UsedCapacityGb:N1} GB / {TotalCapacityGb:N0} GB";

    public double UsagePercent { get; init; }

    /// <summary>
    /// UsagePercent is set when the row is built, not derived from the byte counts here.
    /// </summary>
    public string UsagePercentDisplay => $"%{UsagePercent:N0}";

    public int AssignedTenantCount { get; init; }

    public required string StatusText { get; init; }
}

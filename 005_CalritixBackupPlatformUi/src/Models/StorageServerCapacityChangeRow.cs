/*
 * History row for one capacity change of a storage server, with the before and after sizes shown
 * in whole binary gigabytes.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class StorageServerCapacityChangeRow
{
    public required string ChangeId { get; init; }

    public required string StorageServerId { get; init; }

    public long PreviousCapacityBytes { get; init; }

    public long NewCapacityBytes { get; init; }

    public string? Note { get; init; }

    public Guid ChangedByPlatformUserId { get; init; }

    public DateTimeOffset ChangedAtUtc { get; init; }

    public bool IsLatest { get; init; }

    public double PreviousCapacityGb => PreviousCapacityBytes / 1024.0 / 1024.0 / 1024.0;

    public double NewCapacityGb => NewCapacityBytes / 1024.0 / 1024.0 / 1024.0;

    /// <summary>
    /// N0 rounds to whole GB, so a change of under half a gigabyte can show identical before and
    /// after text.
    /// </summary>
    public string PreviousCapacityDisplay => $"{PreviousCapacityGb:N0} GB";

    public string NewCapacityDisplay => $"{NewCapacityGb:N0} GB";

    public string IsLatestText => IsLatest ? "Son" : string.Empty;
}

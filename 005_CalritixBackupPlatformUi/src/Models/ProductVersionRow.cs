/*
 * Display row for one released product version; CurrentText labels only the current version.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProductVersionRow
{
    public required string VersionId { get; init; }

    public required string ProductId { get; init; }

    public required string VersionNumber { get; init; }

    public string? ReleaseNotes { get; init; }

    public DateTimeOffset ReleasedAtUtc { get; init; }

    public bool IsCurrent { get; init; }

    public int SubscriptionCount { get; init; }

    /// <summary>
    /// Empty rather than null, so non-current rows show a blank cell.
    /// </summary>
    public string CurrentText => IsCurrent ? "Güncel" : string.Empty;
}

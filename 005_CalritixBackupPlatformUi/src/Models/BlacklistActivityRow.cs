/*
 * Row for one blacklist change, with Turkish display text for the action and a local-time
 * timestamp.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class BlacklistActivityRow
{
    public required Guid EntityId { get; init; }
    public required string Action { get; init; }
    /// <summary>
    /// Maps "Created" and "Deleted" to Turkish labels; any other action string is shown unchanged.
    /// </summary>
    public string ActionDisplay => Action switch
    {
        "Created" => "Ekleme",
        "Deleted" => "Çıkarma",
        _ => Action
    };
    public required Guid ChangedByPlatformUserId { get; init; }
    public required string ChangedByDisplay { get; init; }
    public string? Detail { get; init; }
    public required DateTimeOffset ChangedAtUtc { get; init; }
    /// <summary>
    /// Converted to the machine's local time before formatting to day, month, year, hour and
    /// minute.
    /// </summary>
    public string ChangedAtDisplay => ChangedAtUtc.LocalDateTime.ToString("dd.MM.yyyy HH:mm");
}

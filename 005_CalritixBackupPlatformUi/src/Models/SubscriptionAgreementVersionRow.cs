/*
 * Holds one published agreement version for a list grid, deriving a current-version label and a
 * shortened text preview from the raw fields.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class SubscriptionAgreementVersionRow
{
    public required string VersionId { get; init; }
    public required string ProductId { get; init; }
    public required string VersionLabel { get; init; }
    public required string Text { get; init; }
    public DateTimeOffset PublishedAtUtc { get; init; }
    public bool IsCurrent { get; init; }
    public int AcceptanceCount { get; init; }

    /// <summary>
    /// Non-current versions get an empty string, so their cell stays blank.
    /// </summary>
    public string CurrentText => IsCurrent ? "Güncel" : string.Empty;

    /// <summary>Liste grid'i icin — uzun metni kirp.</summary>
    public string TextPreview => Text.Length > 80 ? Text[..80] + "…" : Text;
}

/*
 * Result of a rate sync: rows updated and unmatched codes.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencySyncResult
{
    public required int UpdatedCount { get; init; }
    public required IReadOnlyList<string> UnmatchedAutomaticCodes { get; init; }
}

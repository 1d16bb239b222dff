/*
 * Result of seeding currencies: count added and existing codes skipped.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class CurrencySeedResult
{
    public required int AddedCount { get; init; }
    public required IReadOnlyList<string> SkippedExistingCodes { get; init; }
}

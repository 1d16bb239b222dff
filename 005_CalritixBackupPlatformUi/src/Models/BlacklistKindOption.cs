/*
 * Pairs a blacklist kind value with the label shown for it.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record BlacklistKindOption(string Kind, string Label);

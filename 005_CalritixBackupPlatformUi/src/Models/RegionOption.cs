/*
 * Region choice for selection lists; ToString returns Name for display.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record RegionOption(Guid RegionId, string Name)
{
    public override string ToString()
        => Name;
}

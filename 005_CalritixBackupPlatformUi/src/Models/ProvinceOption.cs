/*
 * Province choice for selection lists; ToString returns Name for display.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record ProvinceOption(Guid ProvinceId, string Name)
{
    public override string ToString()
        => Name;
}

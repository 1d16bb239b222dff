/*
 * Storage server choice for selection lists; ToString returns Name for display.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record StorageServerOption(Guid StorageServerId, string Name)
{
    public override string ToString()
        => Name;
}

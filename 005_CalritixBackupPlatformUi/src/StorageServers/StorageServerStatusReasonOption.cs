/*
 * Pairs a Value with a Label; ToString returns Label for display.
 */
namespace Calritix.Backup.Platform.Ui.StorageServers;

public sealed record StorageServerStatusReasonOption(string Value, string Label)
{
    public override string ToString() => Label;
}

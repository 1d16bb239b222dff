/*
 * Shared constants for control connections: the local command pipe name, the installed service
 * name and the Unix domain socket path.
 */
namespace Calritix.Backup.Application.ServiceControl;

public static class BackupServicePipeEndpoint
{
    public const string PipeName = "Calritix.Backup.Service.Command";
    public const string WindowsServiceName = "Calritix Backup Service";
    public static string UnixSocketPath { get; } = System.IO.Path.Combine("/var/run/calritix-backup", "control.sock");
}

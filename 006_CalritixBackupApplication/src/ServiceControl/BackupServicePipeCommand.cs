/*
 * Command codes for the service control pipe, one per request kind, with Unknown as the default
 * zero value.
 */
using System.Buffers;
using System.IO.Pipes;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Calritix.Backup.Application.ServiceControl;

public enum BackupServicePipeCommand
{
    Unknown,
    RunNow,
    Cancel,
    Download,
    Ping,
    Status,
    GetConfiguration,
    SetConfiguration,
    GetCloudRecoveryOffer,
    ApplyCloudRecoveryOffer,
    EnsureDefenderExclusions
}

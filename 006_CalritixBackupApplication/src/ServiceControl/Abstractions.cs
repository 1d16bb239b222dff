/*
 * Immutable records used at the service control boundary. One carries a command outcome: message,
 * status, an optional run id and a result path. The other is a download request with its target,
 * object, destination and decryption options.
 */
namespace Calritix.Backup.Application.ServiceControl;

public sealed record BackupServiceCommandResult(
    bool Accepted,
    string Message,
    string? RunId = null,
    BackupServiceCommandStatus Status = BackupServiceCommandStatus.Unknown,
    string? ResultFilePath = null);

public sealed record BackupServiceDownloadCommand(
    string TargetId,
    string ObjectKey,
    string DestinationFilePath,
    bool Overwrite = false,
    string RequestedBy = "",
    string? DecryptionPassword = null,
    bool KeepEncrypted = false,
    bool ReuseDownloadedFile = false,
    string? ExpectedSha256Checksum = null);

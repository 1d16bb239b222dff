/*
 * Declares the records a client and the backup service exchange: a request names one command and
 * carries optional payloads, and a response returns the command result with optional status,
 * configuration and cloud recovery offer.
 */
using System.Text.Json;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Application.Security;

namespace Calritix.Backup.Application.ServiceControl;

/// <summary>
/// Every payload defaults to null or false, so callers set just the members that the chosen Command
/// uses.
/// </summary>
public sealed record BackupServicePipeRequest(
    BackupServicePipeCommand Command,
    BackupServiceRunNowCommand? RunNow = null,
    BackupServiceCancelCommand? Cancel = null,
    BackupServiceDownloadCommand? Download = null,
    BackupConfiguration? Configuration = null,
    BackupServiceApplyCloudRecoveryCommand? ApplyCloudRecovery = null,
    bool ForceCheckCloudRecovery = false,
    EnsureDefenderExclusionsCommand? EnsureDefenderExclusions = null);

public sealed record BackupServicePipeResponse(
    BackupServiceCommandResult CommandResult,
    BackupServiceStatus? ServiceStatus = null,
    BackupConfiguration? Configuration = null,
    CloudRecoveryOffer? CloudRecoveryOffer = null);

/// <summary>
/// Resuming is opt-in, because ResumeIfAvailable defaults to false.
/// </summary>
public sealed record BackupServiceRunNowCommand(
    string JobId,
    string RequestedBy,
    bool ResumeIfAvailable = false);

/// <summary>
/// CurrentRun is nullable, and CheckedAt stamps when this status was read.
/// </summary>
public sealed record BackupServiceStatus(
    BackupServiceState State,
    BackupRunSnapshot? CurrentRun,
    DateTimeOffset CheckedAt,
    string Message);

/// <summary>
/// Carries the download folder path for the service's Windows Defender exclusion step.
/// </summary>
public sealed record EnsureDefenderExclusionsCommand(string DownloadFolderPath);

using System;
using System.Collections.Generic;
using Calritix.Backup.Application.Backup;

namespace Calritix.Backup.Application.ServiceControl;

/// <summary>
/// Represents a read model provided by the service for Desktop backup run progress polling.
/// </summary>
/// <param name="RunId">Backup run identifier.</param>
/// <param name="JobId">Job identifier.</param>
/// <param name="JobName">Human-readable backup job name.</param>
/// <param name="Phase">Current service-side backup phase.</param>
/// <param name="StartedAt">Run start time.</param>
/// <param name="ProgressPercent">Overall progress percentage.</param>
/// <param name="Message">Current status message.</param>
/// <param name="Items">Optional per-item progress entries.</param>
public sealed record BackupRunSnapshot(
    string RunId,
    string JobId,
    string JobName,
    BackupRunPhase Phase,
    DateTimeOffset StartedAt,
    double? ProgressPercent,
    string Message,
    IReadOnlyList<BackupRunItemProgress>? Items = null);

/// <summary>
/// Represents a backup cancellation command submitted by the user interface.
/// </summary>
/// <param name="RunId">Backup run identifier to cancel.</param>
/// <param name="RequestedBy">Operator or system that requested the cancellation.</param>
public sealed record BackupServiceCancelCommand(string RunId, string RequestedBy);

/// <summary>
/// Represents a selected-section cloud recovery command sent to the service.
/// </summary>
/// <param name="ApplySettings">Indicates whether cloud settings should be recovered locally.</param>
/// <param name="ApplyHistory">Indicates whether history records should be recovered locally.</param>
public sealed record BackupServiceApplyCloudRecoveryCommand(bool ApplySettings, bool ApplyHistory);

using Calritix.Backup.Application.Backup;

namespace Calritix.Backup.Application.ServiceControl;

/// <summary>
/// Progress of one source-to-target item of a running backup, as polled by the desktop. The
/// percentage stays null until the item reports one.
/// </summary>
public sealed record BackupRunItemProgress(
    string SourceName,
    string TargetName,
    BackupRunItemStatus Status,
    double? ProgressPercent = null,
    string? Message = null);

/*
 * Service-side contract that handles control commands. It runs a job now, cancels a run, handles a
 * download, and applies EnsureDefenderExclusionsAsync. Each method takes its own command type and
 * answers with a BackupServiceCommandResult, honouring the cancellation token.
 */
using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.Security;
using Calritix.Backup.Shared.Notifications;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.ServiceControl;

public interface IBackupServiceCommandHandler
{
    Task<BackupServiceCommandResult> RunNowAsync(BackupServiceRunNowCommand command, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> CancelAsync(BackupServiceCancelCommand command, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> DownloadAsync(BackupServiceDownloadCommand command, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> EnsureDefenderExclusionsAsync(EnsureDefenderExclusionsCommand command, CancellationToken cancellationToken = default);
}

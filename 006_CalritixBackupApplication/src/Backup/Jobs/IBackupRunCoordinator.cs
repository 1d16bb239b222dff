/*
 * Contract that runs a backup job described by a BackupJobRunRequest and returns its
 * BackupRunResult, honouring the cancellation token.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Shared.Scheduling;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Backup.Jobs;

public interface IBackupRunCoordinator
{
    Task<BackupRunResult> RunJobAsync(BackupJobRunRequest request, CancellationToken cancellationToken = default);
}

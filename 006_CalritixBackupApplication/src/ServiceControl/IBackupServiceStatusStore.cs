/*
 * Holds the service's current status and updates it. It can set the state and message, attach a
 * current run snapshot, clear the run while setting a new state, or touch it with an optional
 * message.
 */
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.ServiceControl;

public interface IBackupServiceStatusStore
{
    BackupServiceStatus Current { get; }

    void SetState(BackupServiceState state, string? message);

    void SetCurrentRun(BackupRunSnapshot snapshot);

    void ClearCurrentRun(BackupServiceState state, string? message);

    void Touch(string? message = null);
}

/*
 * Contract that creates a BackupRestorePlan from a plan request, synchronously.
 */
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Restore;

public interface IBackupRestorePlanner
{
    BackupRestorePlan CreatePlan(BackupRestorePlanRequest request);
}

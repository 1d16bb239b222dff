/*
 * Contract that enforces a backup job's retention across the given storage targets and returns an
 * integer.
 */
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Backup;

public interface IBackupRetentionEnforcer
{
    Task<int> EnforceAsync(BackupJobOptions job, IReadOnlyCollection<StorageTargetOptions> targets, CancellationToken cancellationToken = default);
}

/*
 * Contract that purges one retention-held object, addressed by run, target and object key.
 */
namespace Calritix.Backup.Application.Backup;

public interface IBackupRetentionHoldPurger
{
    Task<bool> PurgeAsync(string runId, string targetId, string objectKey, CancellationToken cancellationToken = default);
}

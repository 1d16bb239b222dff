/*
 * Stages of a storage migration, from scheduling through copy, old-data cleanup and outcome.
 */
namespace Calritix.Backup.Platform.Domain.Storage;
public enum StorageMigrationStatus
{
    Scheduled = 0,
    CopyInProgress = 1,
    DeletingOldData = 2,
    Completed = 3,
    Failed = 4,
    Cancelled = 5
}

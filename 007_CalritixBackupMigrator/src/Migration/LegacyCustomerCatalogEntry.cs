/*
 * Holds one legacy catalog row; its string properties default to empty rather than null.
 */
namespace Calritix.Backup.Migrator.Migration;

public sealed class LegacyCustomerCatalogEntry
{
    public LegacyBackupKind BackupKind { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string BucketName { get; set; } = string.Empty;
    public string ScheduleText { get; set; } = string.Empty;
}

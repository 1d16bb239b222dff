
/*
 * Contract that turns a BackupObjectKeyContext into a storage object key string.
 */
namespace Calritix.Backup.Application.Backup;

public interface IBackupObjectKeyFormatter
{
    string Format(BackupObjectKeyContext context);
}

/*
 * Kinds of restorable artifact: unknown, a native database backup, or a file system archive, each
 * with a Turkish label.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Application.Restore;

public enum BackupRestoreArtifactKind
{
    [Display(Name = "Bilinmiyor")]
    Unknown,

    [Display(Name = "Veritabanı yedeği")]
    DatabaseNativeBackup,

    [Display(Name = "Dosya arşivi")]
    FileSystemArchive
}

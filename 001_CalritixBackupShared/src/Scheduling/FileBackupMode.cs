using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Shared.Scheduling;

/// <summary>
/// Full copies every file on every run; Differential copies only the files changed since the
/// previous run and takes a full copy every FullBackupIntervalRuns runs.
/// </summary>
public enum FileBackupMode
{
    [Display(Name = "Tam")]
    Full = 0,

    [Display(Name = "Fark")]
    Differential = 1
}

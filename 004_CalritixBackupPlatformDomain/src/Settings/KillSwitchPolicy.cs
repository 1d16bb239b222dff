using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Settings;

/// <summary>
/// Policy when the configured secrets store (Infisical) is unreachable.
/// </summary>
public enum KillSwitchPolicy
{
    /// <summary>
    /// Zero is FailOpen, so an unset or default policy keeps running as if the kill switch were
    /// off.
    /// </summary>
    [Display(Name = "Açık Kal (FailOpen)")]
    FailOpen = 0,   // Internal: Continue as if kill switch is off

    [Display(Name = "Kapat (FailClosed)")]
    FailClosed = 1  // Internal: Act as if kill switch is on
}

namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>Entitlement endpoint'i ulaşılamaz iken BackupIt desktop davranışı.</summary>
public enum KillSwitchPolicy
{
    /// <summary>
    /// The default enum value is 0, so an unset value means FailOpen.
    /// </summary>
    FailOpen = 0,
    FailClosed = 1,
}

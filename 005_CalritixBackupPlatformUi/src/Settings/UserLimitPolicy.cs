namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>Tenant kullanıcı/tablet sınırı dolu iken yeni kullanıcı eklerken ne olsun.</summary>
public enum UserLimitPolicy
{
    /// <summary>
    /// The default enum value is 0, so an unset policy means Warn.
    /// </summary>
    Warn = 0,
    Block = 1,
}

namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>Platform kullanıcıları için 2FA yöntemi.</summary>
public enum TwoFactorMethod
{
    /// <summary>
    /// The default enum value is 0, so an unset value means 2FA is Disabled.
    /// </summary>
    Disabled = 0,
    Totp = 1,
    OtpEmail = 2,
    OtpSms = 3,
}

using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Settings;

/// <summary>
/// Two-factor options; Disabled is 0, so a default value means no second factor is asked for.
/// </summary>
public enum TwoFactorMethod
{
    /// <summary>
    /// Disabled must stay 0 so unset settings keep meaning no second factor.
    /// </summary>
    [Display(Name = "Kapalı")]
    Disabled = 0,

    /// <summary>Time-based One-Time Password (Google Authenticator, Authy, etc.)</summary>
    [Display(Name = "TOTP")]
    Totp = 1,

    /// <summary>Email verification code sent by VerificationCode service.</summary>
    [Display(Name = "OTP (E-posta)")]
    OtpEmail = 2,

    /// <summary>SMS verification code sent by VerificationCode service.</summary>
    [Display(Name = "OTP (SMS)")]
    OtpSms = 3
}

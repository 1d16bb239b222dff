/*
 * Results of an OTP check, with explicit integer values and display names.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Otp;

/// <summary>
/// OTP kodu doğrulama denemesinin sonucu.
/// </summary>
public enum OtpVerificationOutcome
{
    /// <summary>
    /// Success (0) is the only positive outcome; every other member names why a code was not
    /// accepted.
    /// </summary>
    [Display(Name = "Doğrulandı")] Success = 0,

    [Display(Name = "Kod hatalı")] CodeMismatch = 1,

    [Display(Name = "Süresi doldu")] Expired = 2,

    [Display(Name = "Zaten kullanılmış")] AlreadyConsumed = 3,

    [Display(Name = "Çok fazla deneme")] TooManyAttempts = 4,

    [Display(Name = "Bulunamadı")] NotFound = 5
}

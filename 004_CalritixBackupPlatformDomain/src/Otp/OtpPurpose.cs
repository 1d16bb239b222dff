using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Otp;

/// <summary>
/// Bir OTP talebinin amacı: aktivasyon talebi onayı mı yoksa (kiracı eylemi gerektiren) kiracı
/// aktivasyon ID/key üretim talebi mi (Bölüm 8.3.3)?
/// </summary>
public enum OtpPurpose
{
    /// <summary>
    /// The purpose ties a code to one flow, so a code issued for one purpose should not verify
    /// another.
    /// </summary>
    [Display(Name = "Aktivasyon Onayı")] ActivationApproval = 0,
    [Display(Name = "Kiracı İçin Aktivasyon Üretimi")] TenantActivationIssuance = 1
}

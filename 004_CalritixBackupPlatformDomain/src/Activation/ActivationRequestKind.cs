using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Activation;

/// <summary>
/// aktivasyon talebinin kapsamı: kiracı + abonelik (tenant ve application_subscription) mu, yahut
/// yalnızca kullanıcı + makine (tenant zaten var) mi (Bölüm 8)?
/// </summary>
public enum ActivationRequestKind
{
    /// <summary>
    /// The numeric values are likely persisted, so do not renumber.
    /// </summary>
    [Display(Name = "Kiracı/Abonelik")] TenantSubscription = 0,
    [Display(Name = "Kullanıcı/Makine")] User = 1
}

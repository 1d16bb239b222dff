using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Shared.Platform;

/// <summary>
/// Roles of a platform console user, parsed from the role names the platform API returns. Admin
/// manages tenants and billing; SuperAdmin only tenants; BillingUser only billing.
/// </summary>
public enum PlatformUserRole
{
    [Display(Name = "Rol yok")]
    None = 0,

    [Display(Name = "Kullanıcı")]
    User = 1,

    [Display(Name = "Yönetici")]
    Admin = 2,

    [Display(Name = "Süper yönetici")]
    SuperAdmin = 3,

    [Display(Name = "Faturalama kullanıcısı")]
    BillingUser = 4
}

/*
 * Legal form of a tenant, with explicit stored values 0 and 1.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

public enum TenantEntityType
{
    [Display(Name = "Tüzel")]
    Corporate = 0,

    [Display(Name = "Özel")]
    Individual = 1,
}

/*
 * Channels for contacting a tenant, each carrying a Display name for user-facing lists.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

public enum TenantContactMethod
{
    [Display(Name = "E-posta")]
    Email,

    [Display(Name = "SMS")]
    Sms,

    [Display(Name = "WhatsApp")]
    WhatsApp
}

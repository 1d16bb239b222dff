/*
 * Kinds of identity a blacklist entry can target, each with an explicit integer value and a
 * display name.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Blacklist;

/// <summary>
/// Karaliste kaydının neyi engellediği (Bölüm 4.9/16).
/// </summary>
public enum BlacklistedIdentityKind
{
    [Display(Name = "VKN/TC Kimlik No")] TaxOrNationalId = 0,

    [Display(Name = "E-posta")] Email = 1,

    [Display(Name = "Telefon")] Phone = 2,

    [Display(Name = "Makine Parmak İzi")] Machine = 3
}

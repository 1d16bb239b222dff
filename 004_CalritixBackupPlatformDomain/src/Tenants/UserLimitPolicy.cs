using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Tenants;

/// <summary>
/// Policy applied when user limit exceeds
/// </summary>
public enum UserLimitPolicy
{
    /// <summary>
    /// Warn is 0, so an unset policy only warns when over the user limit.
    /// </summary>
    [Display(Name = "Uyar")]
    Warn,    // Show warning but allow usage

    [Display(Name = "Durdur")]
    Block    // Block new user/operations
}

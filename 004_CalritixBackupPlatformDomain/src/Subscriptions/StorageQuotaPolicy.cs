using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

/// <summary>
/// Policy applied when tenant exceeds storage quota
/// </summary>
public enum StorageQuotaPolicy
{
    /// <summary>
    /// Warn is 0, so an unset policy only warns when over quota.
    /// </summary>
    [Display(Name = "Uyar")]
    Warn,    // Show warning but allow usage

    [Display(Name = "Durdur")]
    Block    // Block new data/operations
}

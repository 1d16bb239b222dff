using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Settings;

/// <summary>
/// Data deletion mode for overdue subscriptions that have exceeded their deletion threshold.
/// </summary>
public enum SubscriptionDataDeletionMode
{
    /// <summary>
    /// Automatic is 0, so a default value deletes without waiting for an admin.
    /// </summary>
    [Display(Name = "Otomatik Sil")]
    Automatic = 0, // Deleted automatically

    /// <summary>
    /// Admin approval must be chosen explicitly, since it is not the zero default.
    /// </summary>
    [Display(Name = "Admin Onayı Gerektir")]
    RequiresAdminApproval = 1 // Requires manual admin approval/confirmation before data deletion.
}

namespace Calritix.Backup.Platform.Ui.Settings;

/// <summary>
/// Subscription biterken verinin nasıl yönetileceği.
/// </summary>
public enum SubscriptionDataDeletionMode
{
    /// <summary>
    /// The default enum value is 0, so an unset value means Automatic deletion.
    /// </summary>
    Automatic = 0,
    RequiresAdminApproval = 1,
}

/*
 * Holds the tenant title and product name that build the header warning about cancelling that
 * subscription.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionCancelViewModel : ViewModelBase
{
    public string TenantTitle { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    public string HeaderText => $"'{TenantTitle} - {ProductName}' aboneliğini iptal etmek üzeresiniz";
}

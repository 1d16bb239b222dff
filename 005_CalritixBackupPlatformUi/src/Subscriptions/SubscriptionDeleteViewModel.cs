/*
 * Holds the tenant title and product name that build the header warning about permanently deleting
 * that subscription.
 */
using Calritix.Platform.Common.Mvvm;

namespace Calritix.Backup.Platform.Ui.Subscriptions;

public sealed class SubscriptionDeleteViewModel : ViewModelBase
{
    public string TenantTitle { get; set; } = string.Empty;

    public string ProductName { get; set; } = string.Empty;

    public string HeaderText => $"'{TenantTitle} - {ProductName}' aboneliğini KALICI olarak silmek üzeresiniz";
}

/*
 * Subscription choice for scheduling a migration; DisplayText names the tenant, the product and
 * the storage server it uses now.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record StorageMigrationSubscriptionOption(
    Guid SubscriptionId,
    Guid TenantId,
    string TenantTitle,
    string ProductName,
    Guid CurrentStorageServerId,
    string CurrentStorageServerName)
{
    public string DisplayText => $"{TenantTitle} - {ProductName} (şu an: {CurrentStorageServerName})";
}

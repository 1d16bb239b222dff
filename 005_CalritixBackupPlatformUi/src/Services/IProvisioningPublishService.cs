/*
 * Declares one call that publishes encFileContent for a product code on behalf of a platform user
 * and returns a ProvisioningPublishResult.
 */
namespace Calritix.Backup.Platform.Ui.Services;

public interface IProvisioningPublishService
{
    Task<ProvisioningPublishResult> PublishAsync(
        string productCode,
        string encFileContent,
        Guid changedByPlatformUserId,
        CancellationToken cancellationToken = default);
}

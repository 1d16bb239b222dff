/*
 * Declares storage for payment gateway provider settings, with a lookup by code, a full listing
 * and deletion of a loaded setting.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Payments;

public interface IPaymentGatewayProviderSettingRepository : IRepository<PaymentGatewayProviderSetting, PaymentGatewayProviderSettingId>
{
    /// <summary>
    /// Returns null when no provider setting has this code.
    /// </summary>
    Task<PaymentGatewayProviderSetting?> GetByCodeAsync(string code, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PaymentGatewayProviderSetting>> ListAllAsync(CancellationToken cancellationToken = default);

    Task DeleteAsync(PaymentGatewayProviderSetting provider, CancellationToken cancellationToken = default);
}

/*
 * Declares storage for per-payment-method settings, with a lookup by payment method and a full
 * listing.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Payments;

public interface IPaymentMethodSettingRepository : IRepository<PaymentMethodSetting, PaymentMethodSettingId>
{
    /// <summary>
    /// Returns null when no setting exists for this method.
    /// </summary>
    Task<PaymentMethodSetting?> GetByMethodAsync(
        PaymentMethod method,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PaymentMethodSetting>> ListAllAsync(CancellationToken cancellationToken = default);
}

/*
 * Declares the contract for payment method settings, keyed by a method string, and for payment
 * gateway provider records, keyed by id. Method settings can only be listed and updated here,
 * while providers can also be created and deleted.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IPaymentGatewayDirectoryService
{
    Task<IReadOnlyList<PaymentMethodSettingRow>> ListPaymentMethodsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Payment methods are identified by their method string, not a Guid, and none of these calls
    /// takes an acting user id.
    /// </summary>
    Task<PaymentMethodSettingRow> UpdatePaymentMethodAsync(
        string method,
        PaymentMethodEditRequest request,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PaymentGatewayProviderRow>> ListProvidersAsync(
        CancellationToken cancellationToken = default);

    Task<PaymentGatewayProviderRow> CreateProviderAsync(
        PaymentGatewayProviderEditRequest request,
        CancellationToken cancellationToken = default);

    Task<PaymentGatewayProviderRow> UpdateProviderAsync(
        Guid providerId,
        PaymentGatewayProviderEditRequest request,
        CancellationToken cancellationToken = default);

    Task DeleteProviderAsync(
        Guid providerId,
        CancellationToken cancellationToken = default);
}

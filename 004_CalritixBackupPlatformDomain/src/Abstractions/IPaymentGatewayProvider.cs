/*
 * Declares what an automated payment gateway must supply: its name, a checkout session for a
 * subscription payment, and handling of the gateway's incoming webhooks.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Payments;

/// <summary>
/// Provider contract for automated payment.
/// </summary>
public interface IPaymentGatewayProvider
{
    string ProviderName { get; }

    Task<PaymentCheckoutSession> CreateCheckoutSessionAsync(
        SubscriptionPayment payment,
        PaymentCheckoutContext context,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the raw body and the headers as received, so the provider gets the request exactly as
    /// it arrived.
    /// </summary>
    Task<PaymentWebhookResult> HandleWebhookAsync(
        string rawPayload,
        IReadOnlyDictionary<string, string> headers,
        CancellationToken cancellationToken = default);
}

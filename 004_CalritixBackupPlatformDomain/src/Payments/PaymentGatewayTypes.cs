/*
 * Plain immutable records exchanged with payment gateway code: a checkout session to redirect to,
 * a parsed webhook outcome, and buyer and redirect details for starting a checkout.
 */
namespace Calritix.Backup.Platform.Domain.Payments;

public sealed record PaymentCheckoutSession(
    string ProviderSessionId,
    string CheckoutUrl,
    DateTimeOffset ExpiresAtUtc);

public sealed record PaymentWebhookResult(
    bool IsValid,
    SubscriptionPaymentId? PaymentId,
    string? ProviderTransactionReference,
    DateTimeOffset? PaidAtUtc,
    string? FailureReason);

public sealed record PaymentCheckoutContext(
    string UserIp,
    string Email,
    string UserName,
    string UserAddress,
    string UserPhone,
    string SuccessRedirectUrl,
    string FailureRedirectUrl);

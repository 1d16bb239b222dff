/*
 * Declares storage for payment documents, adding a lookup of all documents attached to one
 * subscription payment.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Payments;

public interface IPaymentDocumentRepository : IRepository<PaymentDocument, PaymentDocumentId>
{
    Task<IReadOnlyCollection<PaymentDocument>> ListByPaymentAsync(
        SubscriptionPaymentId subscriptionPaymentId,
        CancellationToken cancellationToken = default);
}

/*
 * Payment data access for subscriptions: list the payments of one subscription or of all, list
 * overdue ones, list pending ones past due as of an instant, list those with a due date inside a
 * UTC range, and delete a payment.
 */
using Calritix.Backup.Platform.Domain.Payments;
using Calritix.Backup.Platform.Domain.Subscriptions;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface ISubscriptionPaymentRepository : IRepository<SubscriptionPayment, SubscriptionPaymentId>
{
    /// <summary>
    /// Scoped to a single subscription id, whereas ListAllAsync below covers every subscription.
    /// </summary>
    Task<IReadOnlyCollection<SubscriptionPayment>> ListBySubscriptionAsync(TenantApplicationSubscriptionId subscriptionId, CancellationToken cancellationToken = default);

    /// <summary>Tüm aboneliklerin tüm ödemeleri.</summary>
    Task<IReadOnlyCollection<SubscriptionPayment>> ListAllAsync(CancellationToken cancellationToken = default);

    /// <summary>Vadesi geçmiş ödemeler.</summary>
    Task<IReadOnlyCollection<SubscriptionPayment>> ListOverdueAsync(CancellationToken cancellationToken = default);

    /// <summary>asOfUtc itibarıyla vade tarihi geçmiş ancak hâlâ Pending olan ödemeler.</summary>
    Task<IReadOnlyCollection<SubscriptionPayment>> ListPendingPastDueAsync(DateTimeOffset asOfUtc, CancellationToken cancellationToken = default);

    /// <summary>Vade tarihi [fromUtc, toUtc] aralığında olan ödemeler.</summary>
    Task<IReadOnlyCollection<SubscriptionPayment>> ListDueBetweenAsync(DateTimeOffset fromUtc, DateTimeOffset toUtc, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the payment entity itself rather than its id, as the other delete operations here do.
    /// </summary>
    Task DeleteAsync(SubscriptionPayment payment, CancellationToken cancellationToken = default);
}

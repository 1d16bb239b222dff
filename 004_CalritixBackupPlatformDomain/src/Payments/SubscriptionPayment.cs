/*
 * Tracks one payment owed on an application subscription as a status machine that starts at
 * Pending. Create and Update accept manual methods only. The OnlinePayment method is set solely by
 * MarkPaidByGateway, which also stores the provider and its transaction reference. Update works
 * only while the payment is Pending. MarkOverdue works only from Pending, and Refund only from
 * Paid. Reject works from Pending or Overdue, while Cancel refuses only Paid and Refunded
 * payments. Supporting document ids are kept as a list without duplicates.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Subscriptions;
using TenantApplicationSubscriptionId = Calritix.Backup.Platform.Domain.Subscriptions.TenantApplicationSubscriptionId;

namespace Calritix.Backup.Platform.Domain.Payments;

/// <summary>
/// Bir uygulama abonelik ödeme (SP02) kaydı - firma bu uygulama aboneliğini hangi
/// dönem için, ne zamana kadar, hangi yolla ödemiş?
/// Operatör ödemeyi "Ödendi / Reddedildi" olarak işaretler.
/// </summary>
public sealed class SubscriptionPayment : Entity<SubscriptionPaymentId>
{
    /// <summary>
    /// Holds the attached document ids. AttachDocument is the only method shown that adds to it,
    /// and it skips ids already present.
    /// </summary>
    private readonly List<PaymentDocumentId> documentIds = [];

    private SubscriptionPayment() { }

    private SubscriptionPayment(
        SubscriptionPaymentId id,
        TenantApplicationSubscriptionId subscriptionId,
        Money amount,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        DateTimeOffset? paidAtUtc,
        PaymentStatus status,
        PaymentMethod? method,
        string? provider,
        string? providerTransactionReference,
        string? reference,
        string? note)
        : base(id)
    {
        SubscriptionId = subscriptionId;
        Amount = amount;
        BillingPeriodStart = billingPeriodStart;
        BillingPeriodEnd = billingPeriodEnd;
        DueAtUtc = dueAtUtc;
        PaidAtUtc = paidAtUtc;
        Status = status;
        Method = method;
        Provider = provider;
        ProviderTransactionReference = providerTransactionReference;
        Reference = reference;
        Note = note;
    }

    public TenantApplicationSubscriptionId SubscriptionId { get; }
    /// <summary>
    /// The default! initializer only quiets nullable analysis; the full constructor overwrites it
    /// with the given amount.
    /// </summary>
    public Money Amount { get; private set; } = default!;
    public DateTimeOffset BillingPeriodStart { get; private set; }
    public DateTimeOffset BillingPeriodEnd { get; private set; }
    public DateTimeOffset DueAtUtc { get; private set; }
    public DateTimeOffset? PaidAtUtc { get; private set; }
    public PaymentStatus Status { get; private set; }
    public PaymentMethod? Method { get; private set; }
    public string? Provider { get; private set; }

    /// <summary>
    /// Ödeme sağlayıcısının kendi işlem/fatura referansı. Manuel ödemelerde (banka
    /// havalesi, nakit) anlamlı bir sağlayıcı işlem referansı YOKTUR - yalnızca
    /// sağlayıcı-tahsilatlı (online ödeme) ödemelerde dolar (bkz. <see cref="MarkPaidByGateway"/>).
    /// </summary>
    public string? ProviderTransactionReference { get; private set; }
    public string? Reference { get; private set; }
    public string? Note { get; private set; }
    /// <summary>
    /// Set only by Reject, which trims it; the other transitions leave it unchanged.
    /// </summary>
    public string? RejectionReason { get; private set; }
    /// <summary>
    /// Exposes the list through a read-only interface, so callers cannot add to it but do see ids
    /// attached later.
    /// </summary>
    public IReadOnlyCollection<PaymentDocumentId> DocumentIds => documentIds;

    /// <summary>
    /// Builds a Pending payment with no paid time, provider or provider reference. A null method is
    /// allowed. Reference and note are trimmed, or stored as null when blank.
    /// </summary>
    public static SubscriptionPayment Create(
        TenantApplicationSubscriptionId subscriptionId,
        Money amount,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        PaymentMethod? method,
        string? reference,
        string? note = null)
    {
        // The comparison is strict, so a period whose end equals its start is accepted.
        if (billingPeriodEnd < billingPeriodStart)
        {
            throw new DomainException("Billing period end cannot be before its start.");
        }

        // Only OnlinePayment is refused here; null and every other method pass.
        if (method == PaymentMethod.OnlinePayment)
        {
            throw new DomainException("Online Ödeme yöntemi sadece ödeme sağlayıcısı tarafından otomatik olarak ayarlanabilir.");
        }

        return new SubscriptionPayment(
            SubscriptionPaymentId.New(),
            subscriptionId,
            amount,
            billingPeriodStart,
            billingPeriodEnd,
            dueAtUtc,
            paidAtUtc: null,
            PaymentStatus.Pending,
            method,
            provider: null,
            providerTransactionReference: null,
            string.IsNullOrWhiteSpace(reference) ? null : reference.Trim(),
            string.IsNullOrWhiteSpace(note) ? null : note.Trim());
    }

    public void Update(
        Money amount,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        PaymentMethod? method,
        string? reference,
        string? note = null)
    {
        // Only Pending payments are editable, so an Overdue or Rejected payment cannot be changed
        // through this method.
        if (Status != PaymentStatus.Pending)
        {
            throw new DomainException($"Payment with status '{Status}' cannot be edited.");
        }

        if (billingPeriodEnd < billingPeriodStart)
        {
            throw new DomainException("Billing period end cannot be before its start.");
        }

        if (method == PaymentMethod.OnlinePayment)
        {
            throw new DomainException("Online Ödeme yöntemi sadece ödeme sağlayıcısı tarafından otomatik olarak ayarlanabilir.");
        }

        Amount = amount;
        BillingPeriodStart = billingPeriodStart;
        BillingPeriodEnd = billingPeriodEnd;
        DueAtUtc = dueAtUtc;
        Method = method;
        Reference = string.IsNullOrWhiteSpace(reference) ? null : reference.Trim();
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
    }

    /// <summary>
    /// Attaching an id that is already listed does nothing.
    /// </summary>
    public void AttachDocument(PaymentDocumentId documentId)
    {
        if (!documentIds.Contains(documentId))
        {
            documentIds.Add(documentId);
        }
    }

    public void MarkPaid(DateTimeOffset paidAtUtc)
    {
        // Payments with any status other than Paid, Cancelled or Refunded can be paid, which
        // includes Pending, Overdue and Rejected. Method, Provider and RejectionReason are left as
        // they were.
        if (Status is PaymentStatus.Paid or PaymentStatus.Cancelled or PaymentStatus.Refunded)
        {
            throw new DomainException($"Payment with status '{Status}' cannot be marked as paid.");
        }

        Status = PaymentStatus.Paid;
        PaidAtUtc = paidAtUtc;
    }

    /// <summary>
    /// Sağlayıcı tarafından onaylanan (online) bir ödemeyi kapatır: <see cref="MarkPaid"/>
    /// ile aynı durum geçişi; ayrıca Method'u "Online Ödeme" olarak işaretler ve
    /// sağlayıcı/işlem referanslarını kaydeder.
    /// </summary>
    public void MarkPaidByGateway(DateTimeOffset paidAtUtc, string provider, string? providerTransactionReference)
    {
        if (Status is PaymentStatus.Paid or PaymentStatus.Cancelled or PaymentStatus.Refunded)
        {
            throw new DomainException($"Payment with status '{Status}' cannot be marked as paid.");
        }

        // Both the status check and the provider check run before any assignment, so a failure
        // leaves the payment unchanged.
        if (string.IsNullOrWhiteSpace(provider))
        {
            throw new DomainException("Provider is required for a gateway-confirmed payment.");
        }

        Status = PaymentStatus.Paid;
        PaidAtUtc = paidAtUtc;
        // This overwrites any manual method chosen earlier with OnlinePayment, the only path shown
        // that sets that value.
        Method = PaymentMethod.OnlinePayment;
        Provider = provider.Trim();
        ProviderTransactionReference = string.IsNullOrWhiteSpace(providerTransactionReference)
            ? null
            : providerTransactionReference.Trim();
    }

    public void MarkOverdue()
    {
        // The transition happens only from Pending, so calling it on an already Overdue payment
        // throws.
        if (Status != PaymentStatus.Pending)
        {
            throw new DomainException($"Only a pending payment can become overdue (current: '{Status}').");
        }

        Status = PaymentStatus.Overdue;
    }

    public void Refund()
    {
        // PaidAtUtc and the provider fields are kept after a refund.
        if (Status != PaymentStatus.Paid)
        {
            throw new DomainException("Only a paid payment can be refunded.");
        }

        Status = PaymentStatus.Refunded;
    }

    public void Cancel()
    {
        // Cancelled and Rejected payments can be cancelled again without error. Only Paid and
        // Refunded payments are refused.
        if (Status is PaymentStatus.Paid or PaymentStatus.Refunded)
        {
            throw new DomainException($"Payment with status '{Status}' cannot be cancelled.");
        }

        Status = PaymentStatus.Cancelled;
    }

    public void Reject(string reason)
    {
        // The status is checked before the reason, so a paid payment with a blank reason reports
        // the status error.
        if (Status is not (PaymentStatus.Pending or PaymentStatus.Overdue))
        {
            throw new DomainException($"Payment with status '{Status}' cannot be rejected.");
        }

        if (string.IsNullOrWhiteSpace(reason))
        {
            throw new DomainException("Rejection reason is required.");
        }

        Status = PaymentStatus.Rejected;
        RejectionReason = reason.Trim();
    }
}

/// <summary>
/// Wraps a Guid. New draws a random Guid, and ToString prints its text.
/// </summary>
public readonly record struct SubscriptionPaymentId(Guid Value)
{
    public static SubscriptionPaymentId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

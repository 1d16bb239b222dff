/*
 * Declares the contract for subscription payments and their attached documents. A payment is
 * created with an amount, currency, billing period, due date, method, reference and note, and
 * UpdateAsync takes the same fields again. It is then marked paid, or rejected with a reason.
 * Documents are uploaded from a local file path and fetched by payment and document id. Only
 * UploadDocumentAsync takes an acting platform user id.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IPaymentDirectoryService
{
    Task<IReadOnlyList<PaymentRow>> ListBySubscriptionAsync(Guid subscriptionId, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PaymentRow>> ListAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns only the new payment's id, not a row, so showing the payment takes a later list
    /// call.
    /// </summary>
    Task<Guid> CreateAsync(
        Guid subscriptionId,
        decimal amount,
        string currency,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        string method,
        string reference,
        string note,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// assignedStorageServerId and clearStorageServerAssignment are passed separately, so a null id
    /// with the flag false can be told apart from an explicit request to clear the assignment.
    /// </summary>
    Task MarkPaidAsync(
        Guid paymentId,
        DateTimeOffset paidAtUtc,
        Guid? assignedStorageServerId,
        bool clearStorageServerAssignment,
        CancellationToken cancellationToken = default);

    Task RejectAsync(
        Guid paymentId,
        string reason,
        CancellationToken cancellationToken = default);

    Task ResendApprovalNotificationAsync(Guid paymentId, CancellationToken cancellationToken = default);

    Task UploadDocumentAsync(
        Guid paymentId,
        string filePath,
        string documentType,
        Guid uploadedByPlatformUserId,
        CancellationToken cancellationToken = default);

    Task<IReadOnlyList<PaymentDocumentRow>> ListDocumentsAsync(
        Guid paymentId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a string instead of file bytes, and the caller supplies originalFileName along with
    /// the document id.
    /// </summary>
    Task<string> DownloadDocumentAsync(
        Guid paymentId,
        Guid documentId,
        string originalFileName,
        CancellationToken cancellationToken = default);

    Task UpdateAsync(
        Guid paymentId,
        decimal amount,
        string currency,
        DateTimeOffset billingPeriodStart,
        DateTimeOffset billingPeriodEnd,
        DateTimeOffset dueAtUtc,
        string method,
        string reference,
        string note,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(
        Guid paymentId,
        CancellationToken cancellationToken = default);
}

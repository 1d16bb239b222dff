/*
 * Records a file attached to a subscription payment, with its storage location, original file
 * name, uploader and upload time. The private constructor leaves Upload as the only way to build
 * one, and after creation only the document type can change, through Reclassify.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Payments;

public sealed class PaymentDocument : Entity<PaymentDocumentId>
{
    private PaymentDocument(
        PaymentDocumentId id,
        SubscriptionPaymentId subscriptionPaymentId,
        PaymentDocumentType documentType,
        string storagePath,
        string originalFileName,
        Guid uploadedByPlatformUserId,
        DateTimeOffset uploadedAtUtc)
        : base(id)
    {
        SubscriptionPaymentId = subscriptionPaymentId;
        DocumentType = documentType;
        StoragePath = storagePath;
        OriginalFileName = originalFileName;
        UploadedByPlatformUserId = uploadedByPlatformUserId;
        UploadedAtUtc = uploadedAtUtc;
    }

    public SubscriptionPaymentId SubscriptionPaymentId { get; }

    public PaymentDocumentType DocumentType { get; private set; }

    public string StoragePath { get; }

    public string OriginalFileName { get; }

    public Guid UploadedByPlatformUserId { get; }

    public DateTimeOffset UploadedAtUtc { get; }

    /// <summary>
    /// Generates a new identifier. Storage path, file name and uploader id pass through
    /// Guard.NotEmpty and its return values are stored, while the payment id, type and timestamp
    /// are kept as given.
    /// </summary>
    public static PaymentDocument Upload(
        SubscriptionPaymentId subscriptionPaymentId,
        PaymentDocumentType documentType,
        string storagePath,
        string originalFileName,
        Guid uploadedByPlatformUserId,
        DateTimeOffset uploadedAtUtc) =>
        new(
            PaymentDocumentId.New(),
            subscriptionPaymentId,
            documentType,
            Guard.NotEmpty(storagePath, nameof(storagePath)),
            Guard.NotEmpty(originalFileName, nameof(originalFileName)),
            Guard.NotEmpty(uploadedByPlatformUserId, nameof(uploadedByPlatformUserId)),
            uploadedAtUtc);

    /// <summary>
    /// Accepts any type value, with no comparison against the current one.
    /// </summary>
    public void Reclassify(PaymentDocumentType documentType)
    {
        DocumentType = documentType;
    }
}

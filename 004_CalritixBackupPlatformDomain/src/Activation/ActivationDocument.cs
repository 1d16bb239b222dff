/*
 * Models a signed activation payload issued for a tenant and product, optionally tied to an
 * activation request, and tracks whether it has been delivered. Issue is the only public way to
 * build one. It rejects an empty payload and starts the status at Issued. After that, only the
 * delivery status can change, through MarkDelivered.
 */
using Calritix.Backup.Platform.Domain.Common;
using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Activation;

public sealed class ActivationDocument : Entity<ActivationDocumentId>
{
    private ActivationDocument(
        ActivationDocumentId id,
        TenantId tenantId,
        ProductId productId,
        ActivationRequestId? activationRequestId,
        byte[] signedPayload,
        DateTimeOffset issuedAtUtc,
        DateTimeOffset? expiresAtUtc,
        ActivationDocumentDeliveryStatus deliveryStatus) : base(id)
    {
        TenantId = tenantId;
        ProductId = productId;
        ActivationRequestId = activationRequestId;
        SignedPayload = signedPayload;
        IssuedAtUtc = issuedAtUtc;
        ExpiresAtUtc = expiresAtUtc;
        DeliveryStatus = deliveryStatus;
    }

    public TenantId TenantId { get; }
    public ProductId ProductId { get; }
    public ActivationRequestId? ActivationRequestId { get; }
    public byte[] SignedPayload { get; }
    public DateTimeOffset IssuedAtUtc { get; }
    public DateTimeOffset? ExpiresAtUtc { get; }
    public ActivationDocumentDeliveryStatus DeliveryStatus { get; private set; }

    public static ActivationDocument Issue(
        TenantId tenantId,
        ProductId productId,
        ActivationRequestId? activationRequestId,
        byte[] signedPayload,
        DateTimeOffset issuedAtUtc,
        DateTimeOffset? expiresAtUtc)
    {
        // A zero-length array is refused; the bytes themselves are not inspected here.
        if (signedPayload.Length == 0)
        {
            throw new DomainException("Signed payload cannot be empty.");
        }

        // A fresh id is generated on every call, so two Issue calls with equal input yield
        // distinct documents.
        return new ActivationDocument(ActivationDocumentId.New(), tenantId, productId, activationRequestId,
            signedPayload, issuedAtUtc, expiresAtUtc, ActivationDocumentDeliveryStatus.Issued);
    }

    /// <summary>
    /// Moves any status other than Delivered to Delivered. A second call throws, which lets callers
    /// detect a duplicate delivery.
    /// </summary>
    public void MarkDelivered()
    {
        if (DeliveryStatus == ActivationDocumentDeliveryStatus.Delivered)
        {
            throw new DomainException("Activation document is already delivered.");
        }

        DeliveryStatus = ActivationDocumentDeliveryStatus.Delivered;
    }
}

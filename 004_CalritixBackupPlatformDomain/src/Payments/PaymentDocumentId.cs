/*
 * Typed Guid wrapper for PaymentDocument identifiers, and ToString yields the bare Guid.
 */
namespace Calritix.Backup.Platform.Domain.Payments;

public readonly record struct PaymentDocumentId(Guid Value)
{
    public static PaymentDocumentId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

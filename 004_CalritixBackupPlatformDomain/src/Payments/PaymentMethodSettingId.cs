/*
 * Typed Guid wrapper for PaymentMethodSetting identifiers, and ToString yields the bare Guid.
 */
namespace Calritix.Backup.Platform.Domain.Payments;

public readonly record struct PaymentMethodSettingId(Guid Value)
{
    public static PaymentMethodSettingId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

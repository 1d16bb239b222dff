/*
 * Typed Guid wrapper for gateway provider setting identifiers, and New draws a random Guid.
 */
namespace Calritix.Backup.Platform.Domain.Payments;

public readonly record struct PaymentGatewayProviderSettingId(Guid Value)
{
    public static PaymentGatewayProviderSettingId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

/*
 * Strongly typed Guid key for agreement versions; New uses a random Guid.
 */
namespace Calritix.Backup.Platform.Domain.Subscriptions;

public readonly record struct SubscriptionAgreementVersionId(Guid Value)
{
    public static SubscriptionAgreementVersionId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

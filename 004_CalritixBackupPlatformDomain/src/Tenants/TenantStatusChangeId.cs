/*
 * A strongly typed Guid key for tenant status change records; ToString returns just the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public readonly record struct TenantStatusChangeId(Guid Value)
{
    public static TenantStatusChangeId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

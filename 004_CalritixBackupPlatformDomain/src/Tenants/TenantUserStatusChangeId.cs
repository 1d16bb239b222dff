/*
 * Strongly typed Guid key for user status change records, made by New.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public readonly record struct TenantUserStatusChangeId(Guid Value)
{
    public static TenantUserStatusChangeId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

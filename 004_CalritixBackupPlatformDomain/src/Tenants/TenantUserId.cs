/*
 * Strongly typed Guid key for tenant users, randomly generated by New.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public readonly record struct TenantUserId(Guid Value)
{
    public static TenantUserId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

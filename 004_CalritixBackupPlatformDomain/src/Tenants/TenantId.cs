/*
 * A strongly typed Guid key for tenants; ToString prints only the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public readonly record struct TenantId(Guid Value)
{
    public static TenantId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

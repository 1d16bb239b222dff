/*
 * A strongly typed Guid key for tenant machines; ToString yields the bare Guid text.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public readonly record struct TenantMachineId(Guid Value)
{
    public static TenantMachineId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

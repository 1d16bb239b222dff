/*
 * A strongly typed Guid key for machine status change records; ToString gives only the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Tenants;

public readonly record struct TenantMachineStatusChangeId(Guid Value)
{
    public static TenantMachineStatusChangeId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

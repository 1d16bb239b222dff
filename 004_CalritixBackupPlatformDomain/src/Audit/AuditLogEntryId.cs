/*
 * Guid key for audit entries; ToString prints just the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Audit;

public readonly record struct AuditLogEntryId(Guid Value)
{
    public static AuditLogEntryId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

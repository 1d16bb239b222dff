namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Audit;

/// <summary>
/// Both lookups match entityName as plain text, so callers must use the same name each time an
/// entry is written.
/// </summary>
public interface IAuditLogRepository : IRepository<AuditLogEntry, AuditLogEntryId>
{
    /// <summary>
    /// Entries for one entity.
    /// </summary>
    Task<IReadOnlyCollection<AuditLogEntry>> ListByEntityAsync(
        string entityName,
        Guid entityId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// All entries of one entity type.
    /// </summary>
    Task<IReadOnlyCollection<AuditLogEntry>> ListByEntityNameAsync(
        string entityName,
        CancellationToken cancellationToken = default);
}

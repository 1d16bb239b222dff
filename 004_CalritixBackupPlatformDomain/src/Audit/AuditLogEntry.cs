/*
 * Builds immutable audit records of which user performed which action on which entity, and when,
 * with an optional JSON change payload. Every factory funnels into Create, which validates the
 * name and identifiers before the private constructor runs. The For* helpers only fix the action
 * value. Nothing can change once an entry is built.
 */
using Calritix.Backup.Platform.Domain.Common;

namespace Calritix.Backup.Platform.Domain.Audit;

public sealed class AuditLogEntry : Entity<AuditLogEntryId>
{
    private AuditLogEntry(
        AuditLogEntryId id,
        string entityName,
        Guid entityId,
        AuditAction action,
        Guid changedByPlatformUserId,
        string? changesJson,
        DateTimeOffset changedAtUtc) : base(id)
    {
        EntityName = entityName;
        EntityId = entityId;
        Action = action;
        ChangedByPlatformUserId = changedByPlatformUserId;
        ChangesJson = changesJson;
        ChangedAtUtc = changedAtUtc;
    }

    public string EntityName { get; }
    public Guid EntityId { get; }
    public AuditAction Action { get; }
    public Guid ChangedByPlatformUserId { get; }
    public string? ChangesJson { get; }
    public DateTimeOffset ChangedAtUtc { get; }

    public static AuditLogEntry Create(
        string entityName,
        Guid entityId,
        AuditAction action,
        Guid changedByPlatformUserId,
        string? changesJson,
        DateTimeOffset changedAtUtc)
    {
        // Arguments are evaluated in order, so the first failing guard decides the message: a
        // blank entityName throws before the Guid checks. The name is stored trimmed, and
        // Guid.Empty for either id throws. Null or whitespace changesJson becomes null, while any
        // other text is kept untrimmed.
        return new AuditLogEntry(
            AuditLogEntryId.New(),
            Guard.NotEmpty(entityName, nameof(entityName)),
            Guard.NotEmpty(entityId, nameof(entityId)),
            action,
            Guard.NotEmpty(changedByPlatformUserId, nameof(changedByPlatformUserId)),
            string.IsNullOrWhiteSpace(changesJson) ? null : changesJson,
            changedAtUtc);
    }

    /// <summary>
    /// These helpers take changedAtUtc before changesJson, the reverse of Create, so that
    /// changesJson can stay optional.
    /// </summary>
    public static AuditLogEntry ForCreate(string entityName, Guid entityId, Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc, string? changesJson = null)
        => Create(entityName, entityId, AuditAction.Created, changedByPlatformUserId, changesJson, changedAtUtc);

    public static AuditLogEntry ForUpdate(string entityName, Guid entityId, Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc, string? changesJson = null)
        => Create(entityName, entityId, AuditAction.Updated, changedByPlatformUserId, changesJson, changedAtUtc);

    public static AuditLogEntry ForDelete(string entityName, Guid entityId, Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc, string? changesJson = null)
        => Create(entityName, entityId, AuditAction.Deleted, changedByPlatformUserId, changesJson, changedAtUtc);

    public static AuditLogEntry ForStatusChange(string entityName, Guid entityId, Guid changedByPlatformUserId,
        DateTimeOffset changedAtUtc, string? changesJson = null)
        => Create(entityName, entityId, AuditAction.StatusChanged, changedByPlatformUserId, changesJson, changedAtUtc);
}

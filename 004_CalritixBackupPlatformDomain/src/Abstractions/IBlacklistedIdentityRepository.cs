/*
 * Declares storage for blacklisted identities: a full listing, a lookup by kind and normalized
 * value, and deletion of a loaded entity.
 */
namespace Calritix.Backup.Platform.Domain.Abstractions;

using Calritix.Backup.Platform.Domain.Blacklist;

public interface IBlacklistedIdentityRepository : IRepository<BlacklistedIdentity, BlacklistedIdentityId>
{
    Task<IReadOnlyCollection<BlacklistedIdentity>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Expects a value already normalized by the caller and returns null when no entry matches.
    /// </summary>
    Task<BlacklistedIdentity?> FindAsync(
        BlacklistedIdentityKind kind,
        string normalizedValue,
        CancellationToken cancellationToken = default);

    Task DeleteAsync(BlacklistedIdentity entity, CancellationToken cancellationToken = default);
}

/*
 * Guid key for blacklist entries; ToString prints just the Guid.
 */
namespace Calritix.Backup.Platform.Domain.Blacklist;

public readonly record struct BlacklistedIdentityId(Guid Value)
{
    public static BlacklistedIdentityId New() => new(Guid.NewGuid());

    public override string ToString() => Value.ToString();
}

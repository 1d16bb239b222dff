/*
 * Maps a DatabaseProviderKind to the IDatabaseProvider that handles it.
 */
using Calritix.Backup.Shared.Databases;

namespace Calritix.Backup.Application.Databases;

public interface IDatabaseProviderResolver
{
    IDatabaseProvider Resolve(DatabaseProviderKind provider);
}

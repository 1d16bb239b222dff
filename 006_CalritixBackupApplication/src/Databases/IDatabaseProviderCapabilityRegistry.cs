/*
 * Contract that lists every database provider capability or gets the one for a given kind.
 */
using Calritix.Backup.Shared.Databases;

namespace Calritix.Backup.Application.Databases;

public interface IDatabaseProviderCapabilityRegistry
{
    IReadOnlyCollection<DatabaseProviderCapability> List();

    DatabaseProviderCapability Get(DatabaseProviderKind provider);
}

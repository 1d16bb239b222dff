/*
 * CheckAllAsync returns a list of database coverage results. The warning store reads a nullable
 * DatabaseCoverageWarningState and saves one, both synchronously.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Databases;

public interface IDatabaseCoverageChecker
{
    Task<IReadOnlyList<DatabaseCoverageCheckResult>> CheckAllAsync(CancellationToken cancellationToken = default);
}

public interface IDatabaseCoverageWarningStore
{
    DatabaseCoverageWarningState? TryRead();

    void Save(DatabaseCoverageWarningState state);
}

/*
 * Contract for one database engine, chosen by its Provider kind. It tests a connection to a
 * DatabaseSourceOptions source, lists that source's databases, and runs a backup request.
 */
using Calritix.Backup.Application.Email;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Notifications;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Databases;

public interface IDatabaseProvider
{
    /// <summary>
    /// This is the same DatabaseProviderKind that IDatabaseProviderResolver.Resolve takes, so each
    /// implementation declares the kind it serves.
    /// </summary>
    DatabaseProviderKind Provider { get; }

    Task<Calritix.Backup.Application.Databases.Operations.DatabaseConnectionTestResult> TestConnectionAsync(
        Calritix.Backup.Shared.Databases.DatabaseSourceOptions source,
        CancellationToken cancellationToken = default);

    Task<Calritix.Backup.Application.Databases.Operations.DatabaseListResult> ListDatabasesAsync(
        Calritix.Backup.Shared.Databases.DatabaseSourceOptions source,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// BackupAsync returns a list, so one request may produce more than one DatabaseBackupResult.
    /// </summary>
    Task<IReadOnlyList<Calritix.Backup.Application.Databases.Operations.DatabaseBackupResult>> BackupAsync(
        Calritix.Backup.Application.Databases.Operations.DatabaseBackupRequest request,
        CancellationToken cancellationToken = default);
}

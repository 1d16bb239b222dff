/*
 * Keeps a static table of each supported database engine, with its display name, default port and
 * feature flags. List hands out all entries and Get returns one entry by kind.
 */
using System.Collections.Generic;
using System.Linq;
using Calritix.Backup.Shared.Databases;

namespace Calritix.Backup.Application.Databases;

/// <summary>
/// Flags that are left out default to native backup and connection test supported, and to
/// integrated security and client tooling not needed.
/// </summary>
public sealed record DatabaseProviderCapability(
    DatabaseProviderKind Provider,
    string DisplayName,
    int DefaultPort,
    bool SupportsNativeBackup = true,
    bool SupportsConnectionTest = true,
    bool SupportsIntegratedSecurity = false,
    bool RequiresClientTooling = false);

public sealed class DefaultDatabaseProviderCapabilityRegistry : IDatabaseProviderCapabilityRegistry
{
    /// <summary>
    /// Only SQL Server turns on integrated security. PostgreSQL, MySQL, DB2 and Oracle require
    /// client tooling, and Firebird keeps every default flag.
    /// </summary>
    private static readonly IReadOnlyDictionary<DatabaseProviderKind, DatabaseProviderCapability> Capabilities =
        new Dictionary<DatabaseProviderKind, DatabaseProviderCapability>
        {
            [DatabaseProviderKind.SqlServer] = new(DatabaseProviderKind.SqlServer, "Microsoft SQL Server", 1433, SupportsIntegratedSecurity: true),
            [DatabaseProviderKind.PostgreSql] = new(DatabaseProviderKind.PostgreSql, "PostgreSQL", 5432, RequiresClientTooling: true),
            [DatabaseProviderKind.MySql] = new(DatabaseProviderKind.MySql, "MySQL", 3306, RequiresClientTooling: true),
            [DatabaseProviderKind.Db2] = new(DatabaseProviderKind.Db2, "IBM DB2", 50000, RequiresClientTooling: true),
            [DatabaseProviderKind.Oracle] = new(DatabaseProviderKind.Oracle, "Oracle", 1521, RequiresClientTooling: true),
            [DatabaseProviderKind.Firebird] = new(DatabaseProviderKind.Firebird, "Firebird", 3050)
        };

    public IReadOnlyCollection<DatabaseProviderCapability> List() => Capabilities.Values.ToArray();

    /// <summary>
    /// Indexes the dictionary directly, so a kind without an entry throws KeyNotFoundException.
    /// </summary>
    public DatabaseProviderCapability Get(DatabaseProviderKind provider) => Capabilities[provider];
}

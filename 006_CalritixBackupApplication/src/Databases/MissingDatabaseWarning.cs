/*
 * Lists the databases missing from one source and the names of the jobs they affect.
 */
namespace Calritix.Backup.Application.Databases;

public sealed record MissingDatabaseWarning(
    string SourceId,
    string SourceName,
    IReadOnlyList<string> MissingDatabaseNames,
    IReadOnlyList<string> AffectedJobNames);

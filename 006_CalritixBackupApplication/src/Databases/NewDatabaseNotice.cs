/*
 * Lists the database names reported as new for one source, identified by its id and name.
 */
namespace Calritix.Backup.Application.Databases;

public sealed record NewDatabaseNotice(
    string SourceId,
    string SourceName,
    IReadOnlyList<string> NewDatabaseNames);

/*
 * Immutable result of a coverage check: missing-database warnings, new-database notices, source
 * snapshots and check time.
 */
namespace Calritix.Backup.Application.Databases;

public sealed record DatabaseCoverageWarningState(
    IReadOnlyList<MissingDatabaseWarning> MissingWarnings,
    IReadOnlyList<NewDatabaseNotice> NewDatabaseNotices,
    IReadOnlyList<DatabaseSourceSnapshot> SourceSnapshots,
    DateTimeOffset LastCheckedUtc);

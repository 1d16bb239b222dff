using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Explorer;

/// <summary>
/// Filter object for browsing backup runs. <see cref="Count"/> caps the
/// number of rows returned.
/// </summary>
public sealed record BackupExplorerQuery(
    string? JobId = null,
    string? SourceName = null,
    StorageProviderKind? StorageProvider = null,
    BackupRunStatus? RunStatus = null,
    DateTimeOffset? StartedAfter = null,
    DateTimeOffset? StartedBefore = null,
    int Count = 100);

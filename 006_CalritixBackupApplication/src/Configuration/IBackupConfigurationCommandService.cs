/*
 * Write-side contract for backup configuration. It saves, deletes, enables and disables four kinds
 * of entity: backup jobs, database sources, file sources and storage targets. Each Save method
 * takes a request object and returns a string. Each Delete or SetEnabled method addresses its
 * entity by that kind's id, and SetEnabled takes a plain bool for the new state.
 */
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Notifications;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Configuration;

public interface IBackupConfigurationCommandService
{
    Task<string> SaveBackupJobAsync(SaveBackupJobRequest request, CancellationToken cancellationToken = default);

    Task DeleteBackupJobAsync(string jobId, CancellationToken cancellationToken = default);

    Task<string> SaveDatabaseSourceAsync(SaveDatabaseSourceRequest request, CancellationToken cancellationToken = default);

    Task DeleteDatabaseSourceAsync(string sourceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Enabling is a separate call from saving, so switching a job on or off needs no full
    /// SaveBackupJobRequest.
    /// </summary>
    Task SetBackupJobEnabledAsync(string jobId, bool isEnabled, CancellationToken cancellationToken = default);

    Task SetDatabaseSourceEnabledAsync(string sourceId, bool isEnabled, CancellationToken cancellationToken = default);

    Task<string> SaveFileSourceAsync(SaveFileSourceRequest request, CancellationToken cancellationToken = default);

    Task DeleteFileSourceAsync(string sourceId, CancellationToken cancellationToken = default);

    Task SetFileSourceEnabledAsync(string sourceId, bool isEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Storage targets follow the same save, delete and enable pattern as jobs and both kinds of
    /// source.
    /// </summary>
    Task<string> SaveStorageTargetAsync(SaveStorageTargetRequest request, CancellationToken cancellationToken = default);

    Task DeleteStorageTargetAsync(string targetId, CancellationToken cancellationToken = default);

    Task SetStorageTargetEnabledAsync(string targetId, bool isEnabled, CancellationToken cancellationToken = default);
}

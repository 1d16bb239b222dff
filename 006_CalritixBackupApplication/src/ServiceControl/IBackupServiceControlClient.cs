/*
 * Client-side contract for talking to the backup service. It reads status and recent history, and
 * sends the run, cancel, download and exclusion commands using the same command types as
 * IBackupServiceCommandHandler. It also reads and writes the whole configuration and gets or
 * applies a cloud recovery offer. Status, configuration and offer results are nullable, and
 * SetConfigurationAsync reports a bool.
 */
using System.Buffers;
using System.IO.Pipes;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Databases;
using Calritix.Backup.Application.Databases.Operations;
using Calritix.Backup.Application.Explorer;
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.Notifications;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.ServiceControl;

public interface IBackupServiceControlClient
{
    /// <summary>
    /// A null status is a possible answer, separate from every BackupServiceState value, so callers
    /// must handle it.
    /// </summary>
    Task<BackupServiceStatus?> GetStatusAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyCollection<BackupRunHistoryItem>> GetRecentHistoryAsync(
        int count,
        CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> RunNowAsync(BackupServiceRunNowCommand command, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> CancelAsync(BackupServiceCancelCommand command, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> DownloadAsync(BackupServiceDownloadCommand command, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> EnsureDefenderExclusionsAsync(EnsureDefenderExclusionsCommand command, CancellationToken cancellationToken = default);

    Task<BackupConfiguration?> GetConfigurationAsync(CancellationToken cancellationToken = default);

    Task<bool> SetConfigurationAsync(BackupConfiguration configuration, CancellationToken cancellationToken = default);

    /// <summary>
    /// forceCheck, applySettings and applyHistory take the same arguments as ICloudRecoveryService
    /// on the service side.
    /// </summary>
    Task<CloudRecoveryOffer?> GetCloudRecoveryOfferAsync(bool forceCheck = false, CancellationToken cancellationToken = default);

    Task<BackupServiceCommandResult> ApplyCloudRecoveryAsync(bool applySettings, bool applyHistory, CancellationToken cancellationToken = default);

    /// <summary>
    /// Detail string about the latest connection failure, or null.
    /// </summary>
    string? LastConnectionFailureDetail { get; }
}

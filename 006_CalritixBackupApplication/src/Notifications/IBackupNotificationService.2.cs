using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Email;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Application.Sms;
using Calritix.Backup.Application.WhatsApp;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Email;
using Calritix.Backup.Shared.Notifications;
using Calritix.Backup.Shared.Serilog;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Sends backup result, configuration change and database list change notices.
/// </summary>
public interface IBackupNotificationService
{
    Task NotifyBackupCompletedAsync(BackupConfiguration configuration, BackupRunResult result, CancellationToken cancellationToken = default);

    Task NotifyConfigurationChangedAsync(BackupConfiguration configuration, ConfigurationChangeNotice notice, CancellationToken cancellationToken = default);

    /// <summary>
    /// The new and missing name lists describe the change; the affected job names list which jobs
    /// it touches.
    /// </summary>
    Task NotifyDatabaseListChangedAsync(
        BackupConfiguration configuration,
        string sourceName,
        IReadOnlyList<string> newDatabaseNames,
        IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames,
        CancellationToken cancellationToken = default);
}

/*
 * Contract that loads and saves the whole BackupConfiguration as one unit, asynchronously.
 */
using Calritix.Backup.Shared.Configuration;

namespace Calritix.Backup.Application.Configuration;

public interface IBackupConfigurationStore
{
    Task<BackupConfiguration> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(BackupConfiguration configuration, CancellationToken cancellationToken = default);
}

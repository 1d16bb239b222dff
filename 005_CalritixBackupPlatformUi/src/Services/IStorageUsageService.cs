/*
 * Declares one call that lists storage usage rows, with no filters.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IStorageUsageService
{
    Task<IReadOnlyList<StorageUsageRow>> ListAsync(
        CancellationToken cancellationToken = default);
}

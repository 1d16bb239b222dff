/*
 * Loads and saves the platform settings as a whole; no identifier is involved, so it does not
 * extend the generic repository.
 */
using Calritix.Backup.Platform.Domain.Settings;

namespace Calritix.Backup.Platform.Domain.Abstractions;

public interface IPlatformSettingsRepository
{
    Task<PlatformSettings> GetAsync(CancellationToken cancellationToken = default);

    Task UpdateAsync(PlatformSettings settings, CancellationToken cancellationToken = default);
}

/*
 * Loads and saves all platform preferences together as one PlatformPreferences object.
 */
using Calritix.Backup.Platform.Ui.Settings;

namespace Calritix.Backup.Platform.Ui.Services.Http;

public interface IPlatformSettingsService
{
    Task<PlatformPreferences> LoadAsync(CancellationToken cancellationToken = default);

    Task SaveAsync(PlatformPreferences preferences, CancellationToken cancellationToken = default);
}

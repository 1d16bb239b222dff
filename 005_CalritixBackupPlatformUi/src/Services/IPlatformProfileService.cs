/*
 * Declares the signed-in platform user's own actions: reading the profile, changing the password
 * given the current one, and signing out.
 */
using Calritix.Backup.Platform.Ui.Models;

namespace Calritix.Backup.Platform.Ui.Services;

public interface IPlatformProfileService
{
    Task<PlatformProfile> GetProfileAsync(CancellationToken cancellationToken = default);

    Task ChangePasswordAsync(string currentPassword, string newPassword, CancellationToken cancellationToken = default);

    Task SignOutAsync(CancellationToken cancellationToken = default);
}

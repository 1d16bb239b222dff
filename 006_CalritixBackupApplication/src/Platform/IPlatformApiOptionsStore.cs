/*
 * Holds the current platform API options and lets them be replaced.
 */
using Calritix.Backup.Shared.Platform;

namespace Calritix.Backup.Application.Platform;

public interface IPlatformApiOptionsStore
{
    PlatformApiOptions Current { get; }

    void Set(PlatformApiOptions options);
}

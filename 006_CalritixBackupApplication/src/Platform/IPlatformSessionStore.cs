/*
 * Holds the current platform auth session, which is nullable and can be set or cleared.
 */
namespace Calritix.Backup.Application.Platform;

public interface IPlatformSessionStore
{
    PlatformAuthSession? Current { get; }

    void Set(PlatformAuthSession session);

    void Clear();
}

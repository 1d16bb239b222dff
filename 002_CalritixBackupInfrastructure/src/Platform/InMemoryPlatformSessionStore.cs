using Calritix.Backup.Application.Platform;

namespace Calritix.Backup.Infrastructure.Platform;

/// <summary>
/// Keeps the signed-in session for the life of the process only.
/// </summary>
public sealed class InMemoryPlatformSessionStore : IPlatformSessionStore
{
    private volatile PlatformAuthSession? current;

    public PlatformAuthSession? Current => current;

    public void Set(PlatformAuthSession session)
    {
        ArgumentNullException.ThrowIfNull(session);
        current = session;
    }

    public void Clear() => current = null;
}

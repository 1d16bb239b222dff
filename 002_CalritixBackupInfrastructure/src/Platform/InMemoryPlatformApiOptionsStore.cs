using Calritix.Backup.Application.Platform;
using Calritix.Backup.Shared.Platform;

using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Platform;

/// <summary>
/// Holds one PlatformApiOptions in memory and serves it both as the options store and as
/// IOptions&lt;PlatformApiOptions&gt;, so a value set here is what every client reads next. Nothing
/// is persisted; the console replaces it with its file-backed store.
/// </summary>
public sealed class InMemoryPlatformApiOptionsStore : IPlatformApiOptionsStore, IOptions<PlatformApiOptions>
{
    private volatile PlatformApiOptions current = new();

    public PlatformApiOptions Current => current;

    public PlatformApiOptions Value => current;

    public void Set(PlatformApiOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        current = options;
    }
}

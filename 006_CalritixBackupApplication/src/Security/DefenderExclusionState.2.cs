using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Calritix.Backup.Application.Security;

/// <summary>
/// A null override leaves the download folder to the implementation.
/// </summary>
public interface IWindowsDefenderExclusionCoordinator
{
    Task EnsureExclusionsAsync(string? downloadFolderPathOverride, CancellationToken cancellationToken = default);
}

public interface IDefenderExclusionStateStore
{
    DefenderExclusionState? TryRead();

    void Save(DefenderExclusionState state);
}

namespace Calritix.Backup.Application.Security;

/// <summary>
/// Records the outcome of the most recent Windows Defender exclusion attempt.
/// </summary>
public sealed record DefenderExclusionState(
    string LastKnownDownloadFolderPath,
    DateTimeOffset LastAttemptUtc,
    bool LastAttemptAllSucceeded);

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

namespace Calritix.Backup.Application.Security;

/// <summary>
/// Records the outcome of the most recent Windows Defender exclusion attempt.
/// </summary>
public sealed record DefenderExclusionState(
    string LastKnownDownloadFolderPath,
    DateTimeOffset LastAttemptUtc,
    bool LastAttemptAllSucceeded);

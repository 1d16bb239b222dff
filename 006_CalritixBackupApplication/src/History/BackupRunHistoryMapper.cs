/*
 * Flattens a finished backup run into the history record shape stored for later display. The
 * overloads chain down to the four-argument method, filling missing job identity with null and the
 * checkpoint flag with false. Database backups take priority over generic artifacts when choosing
 * the file path, size and source name. Per-target outcomes are copied field by field into history
 * target items.
 */
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Shared.History;

namespace Calritix.Backup.Application.History;

public static class BackupRunHistoryMapper
{
    /// <summary>
    /// Use this overload when the run is not tied to a job; job id and name become null and no
    /// resumable checkpoint is recorded.
    /// </summary>
    public static BackupRunHistoryItem ToHistoryItem(this BackupRunResult result)
    {
        return ToHistoryItem(result, null, null);
    }

    public static BackupRunHistoryItem ToHistoryItem(this BackupRunResult result, string? jobId, string? jobName)
    {
        return ToHistoryItem(result, jobId, jobName, false);
    }

    /// <summary>
    /// With database backups, the path is the first backup's file and the size is the sum of all
    /// backups; two backups of 100 and 250 bytes record 350. With none, both come from the first
    /// artifact and are null if there are no artifacts.
    /// </summary>
    public static BackupRunHistoryItem ToHistoryItem(this BackupRunResult result, string? jobId, string? jobName, bool hasResumableCheckpoint)
    {
        return new BackupRunHistoryItem(
            result.RunId,
            result.Status,
            result.StartedAt,
            result.FinishedAt,
            result.Message,
            GetSourceName(result),
            result.DatabaseBackups.Count > 0 ? result.DatabaseBackups[0].FilePath : result.Artifacts?.FirstOrDefault()?.FilePath,
            result.DatabaseBackups.Count > 0 ? result.DatabaseBackups.Sum(backup => backup.SizeBytes) : result.Artifacts?.FirstOrDefault()?.SizeBytes,
            result.TargetResults
                .Select(target => new BackupTargetHistoryItem(target.TargetId, target.TargetName, target.Provider, target.Status, target.Message, target.ObjectKey, target.SizeBytes, target.SourceName, target.SourceProvider, target.ArtifactKind, target.ParentRunId, target.Sha256Checksum))
                .ToArray(),
            jobId,
            jobName,
            result.IsSuspicious,
            result.SuspiciousReasons,
            hasResumableCheckpoint);
    }

    /// <summary>
    /// Zero database backups falls back to the first artifact's display name; one gives its
    /// database name; more give a comma-joined list such as "Sales, Hr".
    /// </summary>
    private static string? GetSourceName(BackupRunResult result)
    {
        return result.DatabaseBackups.Count switch
        {
            0 => result.Artifacts?.FirstOrDefault()?.SourceDisplayName,
            1 => result.DatabaseBackups[0].DatabaseName,
            _ => string.Join(", ", result.DatabaseBackups.Select(backup => backup.DatabaseName))
        };
    }
}

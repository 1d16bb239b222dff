/*
 * Defines records passed through file-system backup building and retention: an entry for one
 * stored backup object held until a purge time, the inputs for building a file-system backup
 * artifact, and the build output. The request record replaces the record's default member printing
 * so that its ToString never shows the encryption password.
 */
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Artifact kind defaults to Full, while ParentRunId and Sha256Checksum default to null when not
/// supplied.
/// </summary>
public sealed record BackupRetentionHoldItem(
    string RunId,
    string JobId,
    string JobName,
    string TargetId,
    string TargetName,
    StorageProviderKind TargetProvider,
    string ObjectKey,
    string SourceName,
    string SourceProvider,
    long? SizeBytes,
    DateTimeOffset StartedAt,
    DateTimeOffset RunFinishedAt,
    BackupRunStatus RunStatus,
    BackupTargetStatus TargetStatus,
    string Message,
    DateTimeOffset HeldAtUtc,
    DateTimeOffset PurgeAfterUtc,
    FileBackupArtifactKind ArtifactKind = FileBackupArtifactKind.Full,
    string? ParentRunId = null,
    string? Sha256Checksum = null);

/// <summary>
/// Defaults apply a full mode, an interval of 7 runs, no previous manifest, no password and the
/// Pbes2Aes format.
/// </summary>
public sealed record FileSystemBackupBuildRequest(
    FileSystemSourceOptions Source,
    string WorkingDirectoryPath,
    string JobId,
    string RunId,
    FileBackupMode BackupMode = FileBackupMode.Full,
    int FullBackupIntervalRuns = 7,
    FileBackupManifest? PreviousManifest = null,
    string? EncryptionPassword = null,
    BackupEncryptionFormat EncryptionFormat = BackupEncryptionFormat.Pbes2Aes)
{
    /// <summary>
    /// The record's ToString calls this private method to write its members; returning true tells
    /// it that members were written.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("Source = ");
        builder.Append((object?)Source);
        builder.Append(", WorkingDirectoryPath = ");
        builder.Append(WorkingDirectoryPath);
        builder.Append(", JobId = ");
        builder.Append(JobId);
        builder.Append(", RunId = ");
        builder.Append(RunId);
        builder.Append(", BackupMode = ");
        builder.Append(BackupMode.ToString());
        builder.Append(", FullBackupIntervalRuns = ");
        builder.Append(FullBackupIntervalRuns.ToString());
        builder.Append(", PreviousManifest = ");
        builder.Append((object?)PreviousManifest);
        builder.Append(", EncryptionPassword = ");
        // A set password prints as "***"; appending a null string adds nothing, so an unset
        // password prints an empty value.
        builder.Append(EncryptionPassword is null ? null : "***");
        builder.Append(", EncryptionFormat = ");
        builder.Append(EncryptionFormat.ToString());
        return true;
    }
}

/// <summary>
/// IsIncremental reports which kind of artifact the build produced.
/// </summary>
public sealed record FileSystemBackupBuildResult(
    BackupArtifact Artifact,
    FileBackupManifest UpdatedManifest,
    bool IsIncremental);

/*
 * Declares immutable records: a size and last-write pair per file, a suspicion flag with its
 * reasons, and a run snapshot holding working directory, artifacts and per-target upload outcomes.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace Calritix.Backup.Application.Backup;

public sealed record RansomwareManifestEntry(long SizeBytes, DateTimeOffset LastWriteUtc);

public sealed record RansomwareScanResult(bool IsSuspicious, IReadOnlyList<string> Reasons);

/// <summary>
/// Each entry pairs one artifact file name with one target and records whether that upload
/// succeeded.
/// </summary>
public sealed record ResumableTargetUploadState(
    string ArtifactFileName,
    string TargetId,
    string TargetName,
    string ObjectKey,
    bool Succeeded);

public sealed record ResumableRunState(
    string RunId,
    string JobId,
    string JobName,
    DateTimeOffset StartedAt,
    string WorkingDirectoryPath,
    IReadOnlyList<BackupArtifact> Artifacts,
    IReadOnlyList<ResumableTargetUploadState> TargetUploads,
    DateTimeOffset UpdatedAtUtc);

/*
 * Reports upload progress of one source to one named target, with optional fraction, retry counts
 * and message left null unless given.
 */
using Calritix.Backup.Shared.Backup;

namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Nullable numeric fields let a report omit progress or retry data rather than claim zero.
/// </summary>
public sealed record BackupUploadProgress(
    string SourceName,
    string SourceType,
    string TargetName,
    BackupRunItemStatus Status,
    double? FractionComplete = null,
    int? RetryAttempt = null,
    int? RetryMaxAttempts = null,
    string? Message = null);

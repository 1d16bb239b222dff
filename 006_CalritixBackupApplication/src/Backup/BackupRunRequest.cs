/*
 * Immutable record carrying one backup run's inputs: database sources, storage targets and a
 * working directory, plus optional file-system sources, encryption, ransomware protection, job
 * identity and resume state.
 */
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Application.Backup;

/// <summary>
/// Only the first three parameters are required; the rest have defaults, for example Full file
/// backup mode and a full-backup interval of seven runs.
/// </summary>
public sealed record BackupRunRequest(
    IReadOnlyCollection<DatabaseSourceOptions> Sources,
    IReadOnlyCollection<StorageTargetOptions> Targets,
    string WorkingDirectoryPath,
    string ObjectKeyPrefix = "",
    bool CompressNativeBackup = false,
    IReadOnlyCollection<FileSystemSourceOptions>? FileSystemSources = null,
    string? EncryptionPassword = null,
    BackupEncryptionFormat EncryptionFormat = BackupEncryptionFormat.Pbes2Aes,
    RansomwareProtectionOptions? RansomwareProtection = null,
    string? JobId = null,
    string? JobName = null,
    ResumableRunState? ResumeFrom = null,
    FileBackupMode FileBackupMode = FileBackupMode.Full,
    int FullBackupIntervalRuns = 7);

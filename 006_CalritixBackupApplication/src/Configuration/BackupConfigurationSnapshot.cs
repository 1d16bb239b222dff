namespace Calritix.Backup.Application.Configuration;

using Calritix.Backup.Shared.Configuration;

/// <summary>
/// Ekran için hazırlanmış configuration özeti.
/// </summary>
public sealed record BackupConfigurationSnapshot(
    IReadOnlyCollection<BackupJobSummary> Jobs,
    IReadOnlyCollection<DatabaseSourceSummary> DatabaseSources,
    IReadOnlyCollection<FileSourceSummary> FileSources,
    IReadOnlyCollection<StorageTargetSummary> StorageTargets,
    BackupJobDefaultsOptions JobDefaults,
    FileSourceDefaultsOptions FileSourceDefaults,
    StorageTargetDefaultsOptions StorageTargetDefaults);

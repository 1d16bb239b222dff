/*
 * Holds every section of the backup service's settings in one object: notification channels, job,
 * scheduling, source and storage defaults, encryption, security and ransomware options, plus lists
 * of sources, storage targets and jobs. Each section property starts as a new instance and each
 * list starts empty, so readers get non-null values when nothing was assigned.
 */
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Calritix.Platform.Common.Email;
using Calritix.Platform.Common.Sms;
using Calritix.Platform.Common.WhatsApp;

namespace Calritix.Backup.Shared.Configuration;

/// <summary>Yedekleme servisinin ana ayar dosyasının bütün bölümlerini barındırır.</summary>
public sealed class BackupConfiguration
{
    /// <summary>
    /// Starts at 1 when no other value is set.
    /// </summary>
    public int Version { get; set; } = 1;

    public EmailOptions Email { get; set; } = new();

    public SmsOptions Sms { get; set; } = new();

    public WhatsAppOptions WhatsApp { get; set; } = new();

    public BackupJobDefaultsOptions JobDefaults { get; set; } = new();

    public BackupSchedulingOptions Scheduling { get; set; } = new();

    public FileSourceDefaultsOptions FileSourceDefaults { get; set; } = new();

    public StorageTargetDefaultsOptions StorageTargetDefaults { get; set; } = new();

    public BackupEncryptionOptions Encryption { get; set; } = new();

    public BackupSecurityOptions Security { get; set; } = new();

    public RansomwareProtectionOptions RansomwareProtection { get; set; } = new();

    /// <summary>
    /// These lists start empty, so loops over them run zero times instead of hitting null.
    /// </summary>
    public List<DatabaseSourceOptions> DatabaseSources { get; set; } = [];

    public List<FileSystemSourceOptions> FileSystemSources { get; set; } = [];

    public List<StorageTargetOptions> StorageTargets { get; set; } = [];

    public List<BackupJobOptions> Jobs { get; set; } = [];
}

/*
 * Turns one legacy customer's catalog entry, database names and schedule text, plus the platform's
 * cloud connection, into a backup configuration along with a list of warnings for anything that
 * must be added by hand. Storage targets are created first and their Ids are collected, because
 * each job refers to its database source and targets by Id. The database source exists only when
 * names were found, and jobs are created only when that source exists. Missing pieces are reported
 * as warnings instead of exceptions, so the caller always gets a configuration that has at least
 * the cloud target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;

namespace Calritix.Backup.Migrator.Migration;

/// <summary>
/// Eski müşterinin katalog girdisinden (<see cref="LegacyCustomerCatalogEntry"/>), veritabanı adlarından,
/// zamanlama metninden (<see cref="LegacyScheduleParser"/>) ve platform hedef bağlantısından
/// (<see cref="MigrationTargetConnection"/>) bir <see cref="BackupConfiguration"/> üretir. Bulut hedefi her
/// zaman eklenir; <see cref="LegacyBackupKind.CloudAndLocal"/> müşterilerde yerel hedef de eklenir.
/// </summary>
public static class LegacyBackupConfigurationBuilder
{
    /// <summary>Bulut <see cref="StorageTargetOptions"/> girdisinin <see cref="StorageTargetOptions.Name"/>i.</summary>
    private const string CloudStorageTargetName = "Platform Depolama";

    /// <summary>Yerel belge kopyası <see cref="StorageTargetOptions"/> girdisinin <see cref="StorageTargetOptions.Name"/>i.</summary>
    private const string LocalStorageTargetName = "Yerel Depolama (Belgelerim)";

    /// <summary>Migrator'ce üretilen tek <see cref="DatabaseSourceOptions"/> girdisinin <see cref="DatabaseSourceOptions.Name"/>i.</summary>
    private const string DatabaseSourceName = "Veritabanlari (Eski Araçtan Aktarildi)";

    /// <summary>Üretilen tüm yedekleme işlerinin Windows zaman dilimi kimliği.</summary>
    private const string TenantTimeZoneId = "Turkey Standard Time";

    /// <summary>
    /// An empty databaseNames list or an unparseable schedule is not an error here; both end up as
    /// entries in BuildResult.Warnings.
    /// </summary>
    public static BuildResult Build(
        LegacyCustomerCatalogEntry catalogEntry,
        Guid tenantId,
        Guid subscriptionId,
        Guid tenantMachineId,
        MigrationTargetConnection cloudDestination,
        IReadOnlyList<string> databaseNames)
    {
        // Only these three are checked because their members are read below; the Guid parameters
        // are value types and are written out as text in the object-key settings.
        ArgumentNullException.ThrowIfNull(catalogEntry);
        ArgumentNullException.ThrowIfNull(cloudDestination);
        ArgumentNullException.ThrowIfNull(databaseNames);

        var warnings = new List<string>();
        var configuration = new BackupConfiguration();

        // ---- Bulut Platform Depolama (her zaman) ----
        var cloudTarget = new StorageTargetOptions
        {
            Name = CloudStorageTargetName,
            IsEnabled = true,
            IsPlatformManaged = true,
            Provider = StorageProviderKind.CalritixMinio,
            S3Compatible = new S3CompatibleStorageOptions
            {
                ServiceUrl = cloudDestination.Endpoint,
                BucketName = cloudDestination.BucketName,
                AccessKeyId = cloudDestination.AccessKey,
                SecretAccessKey = cloudDestination.SecretKey,
                UseSsl = cloudDestination.UseSsl,
                ForcePathStyle = true
            },
            ObjectKey = new StorageObjectKeyOptions
            {
                Template = "tenants/{tenantId}/subscriptions/{subscriptionId}/clients/{clientId}/" +
                           "apps/{application}/{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}",
                UseTenantPartition = true,
                TenantId = tenantId.ToString(),
                SubscriptionId = subscriptionId.ToString(),
                ClientId = tenantMachineId.ToString()
            }
        };
        configuration.StorageTargets.Add(cloudTarget);

        // Holds the Ids of every target a job writes to: the cloud Id first, then the local one if
        // it is added.
        var destinationStorageTargetIds = new List<string> { cloudTarget.Id };

        // ---- Yerel belge kopyası (yalnız BackupKind == CloudAndLocal) ----
        if (catalogEntry.BackupKind == LegacyBackupKind.CloudAndLocal)
        {
            // The directory is the root path that LegacyLocalPathBuilder gives for the Database
            // category, and it is created if it does not exist.
            var localTarget = new StorageTargetOptions
            {
                Name = LocalStorageTargetName,
                IsEnabled = true,
                IsPlatformManaged = false,
                Provider = StorageProviderKind.LocalFileSystem,
                LocalFileSystem = new LocalFileSystemStorageOptions
                {
                    DirectoryPath = LegacyLocalPathBuilder.BuildRootPath(LegacyLocalSourceCategory.Database),
                    CreateDirectoryIfMissing = true
                }
            };
            configuration.StorageTargets.Add(localTarget);
            // This makes each job below write to both the cloud and the local target for
            // CloudAndLocal customers.
            destinationStorageTargetIds.Add(localTarget.Id);
        }

        // ---- Veritabanları ----
        if (databaseNames.Count == 0)
        {
            warnings.Add(
                "Eski backup-history.db'de hicbir veritabani adi bulunamadi - Kaynak (Veritabani) OLUSTURULMADI, " +
                "istemci kurulumundan sonra elle eklenmesi gerekecek.");
        }
        // Stays null when no names were found; the job step below checks this to decide whether
        // any job can be created.
        DatabaseSourceOptions? databaseSource = null;
        if (databaseNames.Count > 0)
        {
            // Connects to the local SQL Server with integrated security, encrypting the connection
            // while trusting the server certificate; ToList copies the names so the configuration
            // does not hold the caller's list.
            databaseSource = new DatabaseSourceOptions
            {
                Name = DatabaseSourceName,
                IsEnabled = true,
                Provider = DatabaseProviderKind.SqlServer,
                Connection = new DatabaseConnectionOptions
                {
                    Host = "localhost",
                    UseIntegratedSecurity = true,
                    EncryptConnection = true,
                    TrustServerCertificate = true,
                    DatabaseNames = databaseNames.ToList()
                }
            };
            configuration.DatabaseSources.Add(databaseSource);
        }

        // ---- Zamanlama/BackupJob ----
        var rules = LegacyScheduleParser.Parse(catalogEntry.ScheduleText, out var scheduleWarnings);
        // Parser warnings are appended after the database warning, so warnings appear in the order
        // of the build steps.
        warnings.AddRange(scheduleWarnings);

        if (databaseSource is not null)
        {
            // Creates one job per rule. For example, two rules give two jobs named "CustomerName -
            // suffix", and both share the same source and all collected targets.
            foreach (var rule in rules)
            {
                // The spread expression gives each job its own copy of the target Id list, so
                // editing one job's targets does not change another's.
                configuration.Jobs.Add(new BackupJobOptions
                {
                    Name = catalogEntry.CustomerName + " - " + rule.BuildJobNameSuffix(),
                    IsEnabled = true,
                    ScheduleKind = BackupScheduleKind.Cron,
                    CronExpression = rule.BuildCronExpression(),
                    TimeZoneId = TenantTimeZoneId,
                    DatabaseSourceIds = [databaseSource.Id],
                    StorageTargetIds = [.. destinationStorageTargetIds]
                });
            }
        }
        else if (rules.Count > 0)
        {
            // This warning is added only when rules were parsed but no database source was
            // created.
            warnings.Add(
                "Zamanlama kurallari bulundu ama Kaynak (Veritabani) olusturulamadigi icin " +
                "Yedekleme Isi de OLUSTURULMADI.");
        }

        // This check is separate from the one above, so having no database names and no rules
        // produces the database warning and this one, but not the warning above.
        if (rules.Count == 0)
        {
            warnings.Add(
                "Hicbir zamanlama kurali uretilemedi - Yedekleme Isi olusturulmadi, istemci kurulumundan sonra " +
                "elle eklenmesi gerekecek.");
        }

        // Warnings are returned alongside the configuration, and the configuration always contains
        // at least the cloud storage target.
        return new BuildResult(configuration, warnings);
    }

    /// <summary>
    /// Üretilen <see cref="BackupConfiguration"/> + migrasyon sonrası elle kontrol edilmesi gereken
    /// uyarı listesi.
    /// </summary>
    public sealed record BuildResult(
        BackupConfiguration Configuration,
        IReadOnlyList<string> Warnings);
}

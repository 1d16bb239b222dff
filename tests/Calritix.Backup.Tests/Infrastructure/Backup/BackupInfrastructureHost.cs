/*
 * Builds a service provider the way the application registers its backup infrastructure, with a
 * provisioning file and every state store pointed at one data folder inside a TempFolder. Register
 * returns the collection unbuilt for tests that change it before building, and Create builds it.
 * WaitForAsync polls for work the scheduler does on its own threads, and disposal stops the
 * scheduler before the provider.
 */
using System.Security.Cryptography;
using Calritix.Backup.Infrastructure;
using Calritix.Backup.Infrastructure.Backup;
using Calritix.Backup.Infrastructure.Configuration;
using Calritix.Backup.Infrastructure.Databases;
using Calritix.Backup.Infrastructure.History;
using Calritix.Backup.Infrastructure.Provisioning;
using Calritix.Backup.Infrastructure.Security;
using Calritix.Backup.Infrastructure.ServiceControl;
using Calritix.Backup.Infrastructure.Storage;
using Calritix.Backup.Tests.Shared;
using Microsoft.Extensions.DependencyInjection;
using Quartz;

namespace Calritix.Backup.Tests.Infrastructure.Backup;

/// <summary>
/// The services as AddCalritixBackupInfrastructure registers them, with every state file in one
/// test folder and a provisioning file that holds the client API key and the retention hold days.
/// </summary>
internal sealed class BackupInfrastructureHost : IAsyncDisposable
{
    /// <summary>
    /// The platform API key written into the provisioning file.
    /// </summary>
    public const string ClientApiKey = "test-client-api-key";

    private BackupInfrastructureHost(string dataFolder, ServiceProvider services)
    {
        DataFolder = dataFolder;
        Services = services;
    }

    public string DataFolder { get; }

    public ServiceProvider Services { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public static (IServiceCollection Services, string DataFolder) Register(TempFolder folder, string name = "data", int holdDays = 30)
    {
        // One subfolder per name, so two hosts made in the same TempFolder with different names
        // keep their state apart.
        var data = folder.File(name + "/");
        string At(string path) => Path.Combine(data, path);
        // A fresh random 32-byte key for each host; the provisioning file is encrypted with it and
        // the reader is given the same key.
        var masterKey = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        // The $$$ raw string keeps the JSON's single braces literal and reads {{{...}}} as
        // interpolations, so the key and the hold days go in as values.
        File.WriteAllText(At("provisioning.enc"), ProvisioningFileFormat.Encrypt(
            $$$"""{"general":{"platformApiKey":"{{{ClientApiKey}}}","backupRetentionHoldDays":{{{holdDays}}}}}""", masterKey));

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddCalritixBackupInfrastructure();
        // These options move each store from its default location into the data folder.
        services.Configure<ProvisioningSettingsReaderOptions>(o => (o.FilePath, o.MasterKey) = (At("provisioning.enc"), masterKey));
        services.Configure<ProtectedBackupConfigurationStoreOptions>(o => (o.FilePath, o.KeyDirectory) = (At("backup-settings.enc"), At("keys")));
        services.Configure<JsonLinesBackupRunHistoryStoreOptions>(o => o.FilePath = At("history.jsonl"));
        services.Configure<FileBackupServiceStatusStoreOptions>(o => o.FilePath = At("status.json"));
        services.Configure<FileBackupRetentionHoldStoreOptions>(o => o.FilePath = At("holds.json"));
        services.Configure<FileBackupManifestStoreOptions>(o => o.DirectoryPath = At("manifests"));
        services.Configure<FileRansomwareManifestStoreOptions>(o => o.DirectoryPath = At("ransomware"));
        services.Configure<FileResumableRunStateStoreOptions>(o => o.DirectoryPath = At("resumable-runs"));
        services.Configure<FileResumableUploadStateStoreOptions>(o => o.DirectoryPath = At("resumable-uploads"));
        services.Configure<FileDefenderExclusionStateStoreOptions>(o => o.FilePath = At("defender.json"));
        services.Configure<FileDatabaseCoverageWarningStoreOptions>(o => o.FilePath = At("coverage.json"));
        services.Configure<BackupRunCoordinatorOptions>(o => o.WorkingDirectoryPath = At("work"));
        return (services, data);
    }

    public static BackupInfrastructureHost Create(TempFolder folder, string name = "data", int holdDays = 30)
    {
        var (services, data) = Register(folder, name, holdDays);
        return new BackupInfrastructureHost(data, services.BuildServiceProvider());
    }

    /// <summary>
    /// Polls until the condition holds, for work the scheduler runs on its own threads.
    /// </summary>
    public static async Task<T> WaitForAsync<T>(Func<Task<T>> read, Func<T, bool> done, int seconds = 60)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var value = await read();
            // The deadline is checked only after a read, so on a timeout the last value is still
            // returned and the caller's assertion reports the failure.
            if (done(value) || DateTime.UtcNow > until)
            {
                return value;
            }

            await Task.Delay(100);
        }
    }

    /// <summary>
    /// Stops the scheduler after the runs it started, before the services go.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        var scheduler = await Services.GetRequiredService<ISchedulerFactory>().GetScheduler();
        // Jobs the scheduler started may still be using services, so it stops and waits for them
        // before the provider is disposed.
        await scheduler.Shutdown(waitForJobsToComplete: true);
        await Services.DisposeAsync();
    }
}

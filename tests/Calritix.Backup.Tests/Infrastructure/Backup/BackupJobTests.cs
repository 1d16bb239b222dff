/*
 * Runs backup jobs end to end through the registered services: the command handler and scheduler,
 * which start runs in the background, the coordinator, which runs one and returns its result, and
 * the explorer, retention, ransomware and cloud recovery services around them. Each test makes its
 * own host in a TempFolder and saves a configuration through SaveJobAsync before starting
 * anything. The S3 and MariaDB tests reach the servers whose host, ports and keys TestServers
 * gives.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using Amazon.Runtime;
using Amazon.S3;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Backup.Jobs;
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Explorer;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.Recovery;
using Calritix.Backup.Application.Scheduling;
using Calritix.Backup.Application.Security;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Application.Storage;
using Calritix.Backup.Application.Storage.Operations;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Backup.Shared.Databases;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Sources;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;
using MySqlConnector;

namespace Calritix.Backup.Tests.Infrastructure.Backup;

/// <summary>
/// The backup jobs through the services as AddCalritixBackupInfrastructure registers them, against
/// a local folder, the s3rver and MariaDB of tests/servers.sh.
/// </summary>
public sealed class BackupJobTests
{
    /// <summary>
    /// The configuration's encryption password; the download test decrypts with it and is refused
    /// with another.
    /// </summary>
    private const string Password = "Yedek.Parola1";

    private static async Task<string> NewBucketAsync()
    {
        // Twelve hex characters of a new GUID give a lower-case bucket name no other test uses.
        var bucket = "calritix-" + Guid.NewGuid().ToString("N")[..12];
        // The local server is reached by URL, so path-style addressing puts the bucket in the path
        // rather than in the host name; the region is used for request signing.
        using var client = new AmazonS3Client(
            new BasicAWSCredentials(TestServers.S3AccessKey, TestServers.S3SecretKey),
            new AmazonS3Config { ServiceURL = TestServers.S3ServiceUrl, ForcePathStyle = true, AuthenticationRegion = "us-east-1" });
        await client.PutBucketAsync(bucket);
        return bucket;
    }

    /// <summary>
    /// The service URL can be overridden so a test can point the target at an address nothing
    /// answers.
    /// </summary>
    private static StorageTargetOptions S3Target(string bucket, string serviceUrl = TestServers.S3ServiceUrl)
    {
        var target = new StorageTargetOptions { Name = "S3", Provider = StorageProviderKind.GenericS3Compatible };
        target.S3Compatible.ServiceUrl = serviceUrl;
        target.S3Compatible.BucketName = bucket;
        target.S3Compatible.AccessKeyId = TestServers.S3AccessKey;
        target.S3Compatible.SecretAccessKey = TestServers.S3SecretKey;
        target.S3Compatible.ImmutabilityMode = StorageImmutabilityMode.Disabled;
        return target;
    }

    private static StorageTargetOptions LocalTarget(string directory)
    {
        var target = new StorageTargetOptions { Name = "Yerel", Provider = StorageProviderKind.LocalFileSystem };
        target.LocalFileSystem.DirectoryPath = directory;
        return target;
    }

    /// <summary>
    /// One job over the given sources and targets, saved with the rest of the configuration.
    /// </summary>
    private static async Task<(BackupConfiguration Configuration, BackupJobOptions Job)> SaveJobAsync(
        BackupInfrastructureHost host,
        IEnumerable<FileSystemSourceOptions> files,
        IEnumerable<StorageTargetOptions> targets,
        Action<BackupJobOptions>? configure = null,
        IEnumerable<DatabaseSourceOptions>? databases = null)
    {
        // Sources and targets live in the configuration and the job refers to them by Id, with one
        // encryption password for the whole configuration.
        var configuration = new BackupConfiguration
        {
            FileSystemSources = [.. files],
            DatabaseSources = [.. databases ?? []],
            StorageTargets = [.. targets],
        };
        configuration.Encryption.Password = Password;
        // The job covers every source and every target of the configuration.
        var job = new BackupJobOptions
        {
            Name = "Gece",
            FileSystemSourceIds = [.. configuration.FileSystemSources.Select(source => source.Id)],
            DatabaseSourceIds = [.. configuration.DatabaseSources.Select(source => source.Id)],
            StorageTargetIds = [.. configuration.StorageTargets.Select(target => target.Id)],
        };
        // Runs after the ids are set, so a test can change the mode, schedule, retention or
        // ransomware settings on top of them.
        configure?.Invoke(job);
        configuration.Jobs.Add(job);
        // Saved through the store, so the handler, scheduler and coordinator load it as they would
        // any configuration.
        await host.Get<IBackupConfigurationStore>().SaveAsync(configuration);
        return (configuration, job);
    }

    private static FileSystemSourceOptions Files(TempFolder folder, string name, params (string Path, string Content)[] files)
    {
        foreach (var (path, content) in files)
        {
            folder.File(name + "/" + path, content);
        }

        // The source covers the whole folder the files were written into.
        return new FileSystemSourceOptions { Name = name, IncludePaths = [Path.Combine(folder.Path, name)] };
    }

    /// <summary>
    /// Returns once the history holds at least count runs, or after the 60-second default with
    /// whatever is there, so the assertions that follow report a run that never ended.
    /// </summary>
    private static Task<IReadOnlyCollection<BackupRunHistoryItem>> WaitForRunsAsync(BackupInfrastructureHost host, int count) =>
        BackupInfrastructureHost.WaitForAsync(
            () => host.Get<IBackupRunHistoryStore>().ListRecentAsync(int.MaxValue),
            runs => runs.Count >= count);

    [Fact]
    public async Task Run_now_backs_up_files_and_a_MariaDB_database_to_a_folder_and_S3_and_a_differential_run_resolves_its_chain()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);
        // A random database name keeps repeated runs apart; the finally block drops it.
        var database = "calritix_" + Guid.NewGuid().ToString("N")[..8];
        await using var connection = new MySqlConnection($"Server={TestServers.Host};Port={TestServers.MariaDbPort};User ID={TestServers.MariaDbUser};Password={TestServers.Password};SslMode=None");
        await connection.OpenAsync();
        async Task Sql(string text) { await using var command = new MySqlCommand(text, connection); await command.ExecuteNonQueryAsync(); }
        // One table with one row gives the dump something to hold.
        await Sql($"CREATE DATABASE {database}; CREATE TABLE {database}.t (id INT PRIMARY KEY); INSERT INTO {database}.t VALUES (1);");
        try
        {
            var files = Files(folder, "Belgeler", ("a.txt", "bir"), ("b.txt", "iki"));
            var mariaDb = new DatabaseSourceOptions
            {
                Name = "MariaDB",
                Provider = DatabaseProviderKind.MySql,
                Connection = new DatabaseConnectionOptions
                {
                    Host = TestServers.Host, Port = TestServers.MariaDbPort, UserName = TestServers.MariaDbUser,
                    Password = TestServers.Password, EncryptConnection = false, DatabaseNames = [database],
                },
            };
            var local = LocalTarget(folder.File("kopyalar/"));
            var s3 = S3Target(await NewBucketAsync());
            // Two sources and two targets; Differential mode lets the second run take only the
            // changed file.
            var (_, job) = await SaveJobAsync(host, [files], [local, s3], job => job.FileBackupMode = FileBackupMode.Differential, [mariaDb]);
            var handler = host.Get<IBackupServiceCommandHandler>();

            // RunNowAsync only queues the run, so the test waits for it to show in the history.
            var accepted = await handler.RunNowAsync(new BackupServiceRunNowCommand(job.Id, "test"));
            var first = Assert.Single(await WaitForRunsAsync(host, 1));

            Assert.Equal(BackupServiceCommandStatus.Accepted, accepted.Status);
            Assert.True(first.Status == BackupRunStatus.Succeeded, first.Message);
            // Two sources on two targets give four uploads, and the local folder holds one file
            // for each source.
            Assert.Equal(4, first.TargetResults.Count(result => result.Status == BackupTargetStatus.Uploaded));
            Assert.Equal(2, Directory.GetFiles(local.LocalFileSystem.DirectoryPath, "*", SearchOption.AllDirectories).Length);
            // The bucket holds exactly the keys the run reported for the S3 target, no more and no
            // fewer.
            var s3Objects = await host.Get<IStorageProviderResolver>().Resolve(s3.Provider).ListAsync(new StorageListRequest(s3));
            Assert.Equal(
                first.TargetResults.Where(result => result.TargetId == s3.Id).Select(result => result.ObjectKey).Order(),
                s3Objects.Select(item => item.ObjectKey).Order());

            // Changing one file makes the second run's file copy an incremental one.
            File.WriteAllText(Path.Combine(folder.Path, "Belgeler", "b.txt"), "iki, değişti");
            await handler.RunNowAsync(new BackupServiceRunNowCommand(job.Id, "test"));
            // The history lists the newest run first, so First() is the second run.
            var second = (await WaitForRunsAsync(host, 2)).First();

            var explorer = host.Get<IBackupExplorerService>();
            // Two runs, two sources and two targets give eight copies.
            Assert.Equal(8, (await explorer.SearchAsync(new BackupExplorerQuery(JobId: job.Id))).Count);
            var incremental = (await explorer.SearchAsync(new BackupExplorerQuery(JobId: job.Id, SourceName: "Belgeler")))
                .Single(item => item.RunId == second.RunId && item.TargetId == s3.Id);
            Assert.Equal(FileBackupArtifactKind.Incremental, incremental.ArtifactKind);
            // The chain is resolved from the incremental copy's target, source, start time, kind
            // and parent run, and comes back as the full run followed by the incremental one.
            var chain = await explorer.ResolveRestoreChainAsync(new BackupRestoreChainQuery(
                s3.Id, incremental.SourceName, incremental.StartedAt, incremental.ArtifactKind, incremental.ParentRunId));
            Assert.Equal([first.RunId, second.RunId], chain.Select(item => item.RunId));
        }
        finally
        {
            // Runs even when an assertion fails, so the test database is not left behind.
            await Sql($"DROP DATABASE IF EXISTS {database}");
        }
    }

    [Fact]
    public async Task Scheduler_fires_a_job_on_its_cron_and_refuses_an_invalid_expression()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);
        var (_, job) = await SaveJobAsync(host, [Files(folder, "Belgeler", ("a.txt", "bir"))], [LocalTarget(folder.File("kopyalar/"))], job =>
        {
            job.ScheduleKind = BackupScheduleKind.Cron;
            // A Quartz cron expression with a seconds field that fires every second.
            job.CronExpression = "* * * * * ?";
        });
        var scheduler = host.Get<IBackupJobScheduler>();

        // The job is scheduled rather than run, so the first firing is awaited in the history.
        await scheduler.ScheduleAsync(job, runMissedScheduleOnServiceStart: true);
        var runs = await WaitForRunsAsync(host, 1);
        Assert.Equal([job.Id], await scheduler.GetScheduledJobIdsAsync());
        // Unscheduling before the assertions stops further firings during the rest of the test.
        await scheduler.UnscheduleAsync(job.Id);

        Assert.Equal(BackupRunStatus.Succeeded, runs.First().Status);
        Assert.Empty(await scheduler.GetScheduledJobIdsAsync());
        var validator = host.Get<ICronExpressionValidator>();
        // 02:30:00 on weekdays is valid; minute 61 is out of range.
        Assert.True(validator.Validate("0 30 2 ? * MON-FRI").Succeeded);
        Assert.False(validator.Validate("0 61 2 * * ?").Succeeded);
        job.CronExpression = "her gece";
        // An expression that cannot be parsed makes ScheduleAsync throw FormatException instead of
        // scheduling the job.
        await Assert.ThrowsAsync<FormatException>(() => scheduler.ScheduleAsync(job, false));
    }

    [Fact]
    public async Task Cancelling_a_running_job_ends_it_as_cancelled_with_a_checkpoint()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);
        // Nothing listens on port 1, so the upload waits between retries until it is cancelled.
        var unreachable = S3Target("kova", "http://127.0.0.1:1");
        // Three retries sixty seconds apart keep the run in its retry wait long enough to be seen
        // and cancelled.
        unreachable.Transfer = new TransferOptions { RetryCount = 3, RetryDelaySeconds = 60 };
        var (configuration, job) = await SaveJobAsync(host, [Files(folder, "Belgeler", ("a.txt", "bir"))], [unreachable]);
        var handler = host.Get<IBackupServiceCommandHandler>();

        await handler.RunNowAsync(new BackupServiceRunNowCommand(job.Id, "test"));
        var status = host.Get<IBackupServiceStatusStore>();
        // The run id is taken from the status store's current run once its phase is RetryWaiting.
        var waiting = await BackupInfrastructureHost.WaitForAsync(() => Task.FromResult(status.Current.CurrentRun), run => run?.Phase == BackupRunPhase.RetryWaiting);
        var cancel = await handler.CancelAsync(new BackupServiceCancelCommand(waiting!.RunId, "test"));
        var run = Assert.Single(await WaitForRunsAsync(host, 1));

        Assert.Equal(BackupServiceCommandStatus.Accepted, cancel.Status);
        // The cancelled run keeps its id in the history and leaves a checkpoint to resume from.
        Assert.Equal((waiting.RunId, BackupRunStatus.Cancelled, true), (run.RunId, run.Status, run.HasResumableCheckpoint));
        // Once it has ended, the run cannot be cancelled again and the handler reports
        // JobNotFound.
        Assert.Equal(BackupServiceCommandStatus.JobNotFound, (await handler.CancelAsync(new BackupServiceCancelCommand(run.RunId, "test"))).Status);

        // Resuming carries on the same run from its checkpoint (here failing at once, no retries).
        configuration.StorageTargets[0].Transfer.RetryCount = 0;
        await host.Get<IBackupConfigurationStore>().SaveAsync(configuration);
        // Unlike RunNowAsync, the coordinator is awaited to the end of the run, and
        // ResumeIfAvailable makes it pick up the checkpoint.
        var resumed = await host.Get<IBackupRunCoordinator>().RunJobAsync(new BackupJobRunRequest(job.Id, ResumeIfAvailable: true));
        // The same run id shows the run was resumed rather than started anew; with no retries the
        // unreachable target fails it.
        Assert.Equal((run.RunId, BackupRunStatus.Failed), (resumed.RunId, resumed.Status));
    }

    [Fact]
    public async Task Defender_exclusion_attempt_is_recorded_and_off_Windows_as_not_succeeded()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);

        // The attempt is accepted on any operating system.
        var result = await host.Get<IBackupServiceCommandHandler>().EnsureDefenderExclusionsAsync(new EnsureDefenderExclusionsCommand(folder.Path));

        Assert.True(result.Accepted);
        var state = host.Get<IDefenderExclusionStateStore>().TryRead();
        // The state keeps the folder passed in and records full success only on Windows.
        Assert.Equal((folder.Path, OperatingSystem.IsWindows()), (state!.LastKnownDownloadFolderPath, state.LastAttemptAllSucceeded));
    }

    [Fact]
    public async Task Command_handler_downloads_verifies_and_decrypts_a_copy_and_refuses_a_wrong_password()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);
        var files = Files(folder, "Belgeler", ("a.txt", "gizli içerik"));
        // An encrypted source, so reading the copy needs the configuration's password.
        files.Encrypt = true;
        var local = LocalTarget(folder.File("kopyalar/"));
        var (_, job) = await SaveJobAsync(host, [files], [local]);
        // The coordinator runs the job to its end, giving one copy on the one target.
        var run = await host.Get<IBackupRunCoordinator>().RunJobAsync(new BackupJobRunRequest(job.Id));
        var copy = Assert.Single(run.TargetResults);
        var handler = host.Get<IBackupServiceCommandHandler>();
        // Each download writes to its own file under the test folder, with the password and the
        // SHA-256 checksum to verify.
        BackupServiceDownloadCommand Download(string name, string? password, string? checksum) =>
            new(local.Id, copy.ObjectKey!, Path.Combine(folder.Path, name), DecryptionPassword: password, ExpectedSha256Checksum: checksum);

        // A wrong password comes back as PasswordRequired even with the right checksum.
        var wrongPassword = await handler.DownloadAsync(Download("yanlis.zip", "Yanlış.1", copy.Sha256Checksum));
        // A checksum other than the copy's fails the download and, as checked below, leaves no
        // file at its path.
        var corrupt = await handler.DownloadAsync(Download("bozuk.zip", Password, new string('0', 64)));
        var downloaded = await handler.DownloadAsync(Download("dogru.zip", Password, copy.Sha256Checksum));

        Assert.Equal(BackupServiceCommandStatus.PasswordRequired, wrongPassword.Status);
        Assert.Equal(BackupServiceCommandStatus.ChecksumMismatch, corrupt.Status);
        Assert.False(File.Exists(Path.Combine(folder.Path, "bozuk.zip")));
        Assert.Equal(BackupServiceCommandStatus.Accepted, downloaded.Status);
        // The accepted download is the decrypted zip, and its entry holds the original text.
        using var archive = ZipFile.OpenRead(downloaded.ResultFilePath!);
        using var reader = new StreamReader(archive.GetEntry("Belgeler/a.txt")!.Open());
        Assert.Equal("gizli içerik", reader.ReadToEnd());
    }

    [Fact]
    public async Task Retention_moves_an_expired_copy_to_a_hold_and_the_purger_deletes_it_once_the_hold_ends()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);
        var local = LocalTarget(folder.File("kopyalar/"));
        // Copies older than seven days fall under retention.
        var (_, job) = await SaveJobAsync(host, [Files(folder, "Belgeler", ("a.txt", "bir"))], [local], job => job.RetentionDays = 7);
        var run = await host.Get<IBackupRunCoordinator>().RunJobAsync(new BackupJobRunRequest(job.Id));
        // A copy of the same source from forty days ago, still on the target.
        var oldCopy = run.TargetResults.Single().ObjectKey!.Replace(run.RunId, "eski");
        // The current copy's file; the old copy becomes a byte-for-byte duplicate at the key with
        // "eski" in place of the run id.
        var artifactPath = Path.Combine(local.LocalFileSystem.DirectoryPath, run.TargetResults.Single().ObjectKey!);
        var oldPath = Path.Combine(local.LocalFileSystem.DirectoryPath, oldCopy);
        Directory.CreateDirectory(Path.GetDirectoryName(oldPath)!);
        File.Copy(artifactPath, oldPath);
        var history = host.Get<IBackupRunHistoryStore>();
        var current = (await history.ListRecentAsync(1)).Single();
        // The imported run is the current one moved forty days back and pointed at the old key, so
        // it is past the seven-day retention.
        await history.ImportMissingAsync([current with
        {
            RunId = "eski",
            StartedAt = current.StartedAt.AddDays(-40),
            FinishedAt = current.FinishedAt.AddDays(-40),
            TargetResults = [current.TargetResults.Single() with { ObjectKey = oldCopy }],
        }]);
        var explorer = host.Get<IBackupExplorerService>();
        var purger = host.Get<IBackupRetentionHoldPurger>();

        // One expired copy is moved to a hold rather than deleted, and the current copy is not
        // touched.
        Assert.Equal(1, await host.Get<IBackupRetentionEnforcer>().EnforceAsync(job, [local]));
        var held = Assert.Single(await explorer.ListHeldAsync());
        Assert.Equal(("eski", oldCopy), (held.RunId, held.ObjectKey));
        // A held copy is listed as held and no longer shows in search.
        Assert.DoesNotContain(await explorer.SearchAsync(new BackupExplorerQuery()), item => item.RunId == "eski");
        // The hold has not ended yet, so the purger returns false and the file stays; the host's
        // provisioning file sets 30 hold days.
        Assert.False(await purger.PurgeAsync("eski", local.Id, oldCopy));
        Assert.True(File.Exists(oldPath));

        var holds = host.Get<IBackupRetentionHoldStore>();
        var hold = (await holds.ListAllAsync()).Single();
        // While another process has the hold file open, an add leaves the file as it is rather
        // than replacing it with the new hold alone.
        using (new FileStream(Path.Combine(host.DataFolder, "holds.json"), FileMode.Open, FileAccess.Read, FileShare.None))
        {
            await holds.AddAsync([hold with { RunId = "yeni" }]);
        }

        // Only the original hold is listed, so the blocked add neither threw nor overwrote the
        // file.
        Assert.Equal([hold], await holds.ListAllAsync());
        await holds.RemoveAsync([(hold.RunId, hold.TargetId, hold.ObjectKey)]);
        // Added again with an end a minute ago, the hold is now due.
        await holds.AddAsync([hold with { PurgeAfterUtc = DateTimeOffset.UtcNow.AddMinutes(-1) }]);

        // The purger deletes only the held copy's file and clears the hold, and the current copy
        // is kept.
        Assert.True(await purger.PurgeAsync("eski", local.Id, oldCopy));
        Assert.False(File.Exists(oldPath));
        Assert.True(File.Exists(artifactPath));
        Assert.Empty(await explorer.ListHeldAsync());
    }

    [Fact]
    public async Task Ransomware_protection_stops_a_run_on_a_blacklisted_extension_or_encrypted_looking_files()
    {
        using var folder = new TempFolder();
        await using var host = BackupInfrastructureHost.Create(folder);
        var files = Files(folder, "Belgeler", ("a.txt", "bir"), ("OKU-BENI.locked", "fidye"));
        var local = LocalTarget(folder.File("kopyalar/"));
        // Both the extension blacklist and the check for random-looking content are on.
        var (configuration, job) = await SaveJobAsync(host, [files], [local], job => job.RansomwareProtection = new RansomwareProtectionOptions
        {
            ExtensionBlacklistEnabled = true,
            BlacklistedExtensions = [".locked"],
            EntropyAnomalyEnabled = true,
        });
        var coordinator = host.Get<IBackupRunCoordinator>();

        // The first run meets the ".locked" file.
        var blacklisted = await coordinator.RunJobAsync(new BackupJobRunRequest(job.Id));
        File.Delete(Path.Combine(folder.Path, "Belgeler", "OKU-BENI.locked"));
        // With that file gone, 8192 random bytes in a.txt make the second run see content that
        // looks encrypted.
        File.WriteAllBytes(Path.Combine(folder.Path, "Belgeler", "a.txt"), RandomNumberGenerator.GetBytes(8192));
        var encrypted = await coordinator.RunJobAsync(new BackupJobRunRequest(job.Id));

        foreach (var run in new[] { blacklisted, encrypted })
        {
            // Each suspicious run fails before anything is uploaded.
            Assert.Equal((BackupRunStatus.Failed, true), (run.Status, run.IsSuspicious));
            Assert.Empty(run.TargetResults);
        }

        // Each run gives one reason: the blacklisted extension, then encrypted or random-looking
        // data.
        Assert.Contains(".locked", Assert.Single(blacklisted.SuspiciousReasons!));
        Assert.Contains("şifreli/rastgele", Assert.Single(encrypted.SuspiciousReasons!));
        Assert.Empty(Directory.GetFiles(local.LocalFileSystem.DirectoryPath, "*", SearchOption.AllDirectories));
        // Both runs are kept in the history, marked suspicious.
        Assert.All(await host.Get<IBackupRunHistoryStore>().ListRecentAsync(10), run => Assert.True(run.IsSuspicious));
    }

    [Fact]
    public async Task Cloud_recovery_offers_and_applies_the_settings_snapshot_and_history_kept_on_the_platform_target()
    {
        using var folder = new TempFolder();
        // The platform target is the S3 bucket marked as the platform-managed provider, with keys
        // partitioned under a fresh tenant and subscription for one client.
        var platform = S3Target(await NewBucketAsync());
        platform.Provider = StorageProviderKind.CalritixMinio;
        platform.IsPlatformManaged = true;
        platform.ObjectKey.UseTenantPartition = true;
        platform.ObjectKey.TenantId = Guid.NewGuid().ToString();
        platform.ObjectKey.SubscriptionId = Guid.NewGuid().ToString();
        platform.ObjectKey.ClientId = "makine-1";

        // The earlier machine kept its settings and a run there.
        BackupRunResult earlierRun;
        // The earlier host has its own data folder, and leaving the block stops its scheduler and
        // services before the reinstalled host starts.
        await using (var earlier = BackupInfrastructureHost.Create(folder, "eski"))
        {
            var (_, job) = await SaveJobAsync(earlier, [Files(folder, "Belgeler", ("a.txt", "bir"))], [platform]);
            earlierRun = await earlier.Get<IBackupRunCoordinator>().RunJobAsync(new BackupJobRunRequest(job.Id));
        }

        // The reinstalled machine knows only the platform target its licence gives; saving it does
        // not replace the earlier snapshot before the recovery is resolved.
        await using var reinstalled = BackupInfrastructureHost.Create(folder, "yeni");
        var recovery = reinstalled.Get<ICloudRecoveryService>();
        // Before any configuration is saved, the check finds nothing to offer.
        Assert.Equal(CloudRecoveryOffer.None, await recovery.GetOfferAsync(forceCheck: true));
        await reinstalled.Get<IBackupConfigurationStore>().SaveAsync(new BackupConfiguration { StorageTargets = [platform] });

        // After only the platform target is saved, the check finds both the settings snapshot and
        // the run history.
        var offer = await recovery.GetOfferAsync(forceCheck: true);
        // Taken before applying, so the test waits on the resolution that ApplyAsync brings.
        var gate = reinstalled.Get<ICloudRecoveryGate>().WaitForResolutionAsync();
        var applied = await recovery.ApplyAsync(applySettings: true, applyHistory: true);

        Assert.Equal(new CloudRecoveryOffer(HasHistoryOffer: true, HasSettingsOffer: true), offer);
        Assert.True(applied.Accepted, applied.Message);
        // Task.WaitAsync throws TimeoutException if the gate has not opened within five seconds.
        await gate.WaitAsync(TimeSpan.FromSeconds(5));
        // Applying the settings brings back the earlier job, and applying the history brings back
        // its run.
        Assert.Equal("Gece", Assert.Single((await reinstalled.Get<IBackupConfigurationStore>().LoadAsync()).Jobs).Name);
        var restored = Assert.Single(await reinstalled.Get<IBackupRunHistoryStore>().ListRecentAsync(10));
        Assert.Equal((earlierRun.RunId, BackupRunStatus.Succeeded), (restored.RunId, restored.Status));
    }
}

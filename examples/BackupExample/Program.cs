// Registers the backup infrastructure, saves a file source, a local folder target and a job
// through the configuration services, runs the job through the service command handler and prints
// the run history and the explorer's list of copies.
//
// dotnet run --project examples/BackupExample [folder]
// Everything is written under the folder (default: <temp>/calritix-backup-example): the files to
// back up in "belgeler", the copies in "yedekler", the service's state in "data".
using Calritix.Backup.Application.Configuration;
using Calritix.Backup.Application.Explorer;
using Calritix.Backup.Application.History;
using Calritix.Backup.Application.ServiceControl;
using Calritix.Backup.Infrastructure;
using Calritix.Backup.Infrastructure.Backup;
using Calritix.Backup.Infrastructure.Configuration;
using Calritix.Backup.Infrastructure.History;
using Calritix.Backup.Infrastructure.ServiceControl;
using Calritix.Backup.Infrastructure.Storage;
using Calritix.Backup.Shared.Scheduling;
using Calritix.Backup.Shared.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

var root = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "calritix-backup-example"));
var sourceFolder = Directory.CreateDirectory(Path.Combine(root, "belgeler")).FullName;
var targetFolder = Path.Combine(root, "yedekler");
string Data(string name) => Path.Combine(root, "data", name);
File.WriteAllText(Path.Combine(sourceFolder, "not.txt"), $"Örnek belge, {DateTimeOffset.Now:u}");

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddSimpleConsole().SetMinimumLevel(LogLevel.Warning));
services.AddCalritixBackupInfrastructure();
// The service keeps its state under the machine's program data folder; the example keeps it in
// its own folder instead.
services.Configure<ProtectedBackupConfigurationStoreOptions>(o => (o.FilePath, o.KeyDirectory) = (Data("backup-settings.enc"), Data("keys")));
services.Configure<JsonLinesBackupRunHistoryStoreOptions>(o => o.FilePath = Data("history.jsonl"));
services.Configure<FileBackupServiceStatusStoreOptions>(o => o.FilePath = Data("status.json"));
services.Configure<FileBackupRetentionHoldStoreOptions>(o => o.FilePath = Data("holds.json"));
services.Configure<FileBackupManifestStoreOptions>(o => o.DirectoryPath = Data("manifests"));
services.Configure<FileRansomwareManifestStoreOptions>(o => o.DirectoryPath = Data("ransomware"));
services.Configure<FileResumableRunStateStoreOptions>(o => o.DirectoryPath = Data("resumable-runs"));
services.Configure<FileResumableUploadStateStoreOptions>(o => o.DirectoryPath = Data("resumable-uploads"));
services.Configure<BackupRunCoordinatorOptions>(o => o.WorkingDirectoryPath = Data("work"));
await using var provider = services.BuildServiceProvider();

// Fixed ids, so running the example again updates the same source, target and job.
var commands = provider.GetRequiredService<IBackupConfigurationCommandService>();
var sourceId = await commands.SaveFileSourceAsync(new SaveFileSourceRequest(
    "ornek-kaynak", "Belgeler", true, [sourceFolder], ["*.tmp"], false, true, true, false));
var targetId = await commands.SaveStorageTargetAsync(new SaveStorageTargetRequest(
    "ornek-hedef", "Yerel Yedekler", true, StorageProviderKind.LocalFileSystem, targetFolder,
    "", "", "", "", "", "", "", "", "", "", false, false, 2, StorageImmutabilityMode.Disabled, null,
    "", "", "", "", "", "", "", "", "", "", "", null));
var jobId = await commands.SaveBackupJobAsync(new SaveBackupJobRequest(
    "ornek-is", "Örnek İş", true, BackupScheduleKind.Manual, "", "", 1, 4, null, 30,
    [], [sourceId], [targetId], FileBackupMode: FileBackupMode.Differential));

// The handler queues the run on the scheduler; the run itself goes on in the background.
var history = provider.GetRequiredService<IBackupRunHistoryStore>();
var runsBefore = (await history.ListRecentAsync(int.MaxValue)).Count;
var accepted = await provider.GetRequiredService<IBackupServiceCommandHandler>()
    .RunNowAsync(new BackupServiceRunNowCommand(jobId, Environment.UserName));
Console.WriteLine($"Çalıştır: {accepted.Message}");
var deadline = DateTime.UtcNow.AddMinutes(2);
while ((await history.ListRecentAsync(int.MaxValue)).Count == runsBefore && DateTime.UtcNow < deadline)
{
    await Task.Delay(200);
}

Console.WriteLine();
Console.WriteLine("Geçmiş:");
foreach (var run in await history.ListRecentAsync(10))
{
    Console.WriteLine($"  {run.StartedAt.LocalDateTime:g}  {run.JobName}  {run.Status}  {run.Message}");
}

Console.WriteLine();
Console.WriteLine("Gezgin:");
foreach (var copy in await provider.GetRequiredService<IBackupExplorerService>().SearchAsync(new BackupExplorerQuery(JobId: jobId)))
{
    Console.WriteLine($"  {copy.StartedAt.LocalDateTime:g}  {copy.SourceName} → {copy.TargetName}  {copy.ArtifactKind}  {copy.SizeBytes} bayt  {copy.ObjectKey}");
}

await (await provider.GetRequiredService<ISchedulerFactory>().GetScheduler()).Shutdown(waitForJobsToComplete: true);

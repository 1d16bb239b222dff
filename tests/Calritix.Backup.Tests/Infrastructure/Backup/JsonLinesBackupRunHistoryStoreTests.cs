/*
 * Exercises the JSON-lines run history store against a real file and a recording cloud sync:
 * appends, a hand-written damaged line, newest-first listing with a limit, and import of runs that
 * are not already present.
 */
using Calritix.Backup.Application.History;
using Calritix.Backup.Infrastructure.History;
using Calritix.Backup.Shared.History;
using Calritix.Backup.Shared.Storage;
using Calritix.Backup.Tests.Shared;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Tests.Infrastructure.Backup;

public sealed class JsonLinesBackupRunHistoryStoreTests
{
    private sealed class RecordingCloudSync : IBackupRunHistoryCloudSync
    {
        public List<string> Uploaded { get; } = [];

        public Task TryUploadAsync(BackupRunHistoryItem item, CancellationToken cancellationToken = default)
        {
            Uploaded.Add(item.RunId);
            return Task.CompletedTask;
        }

        public Task<bool> HasCloudCatalogAsync(StorageTargetOptions? target = null, CancellationToken cancellationToken = default) => Task.FromResult(false);

        public Task<IReadOnlyCollection<BackupRunHistoryItem>> DownloadCatalogAsync(StorageTargetOptions? target = null, CancellationToken cancellationToken = default)
            => Task.FromResult<IReadOnlyCollection<BackupRunHistoryItem>>([]);
    }

    /// <summary>
    /// The day picks the January date, so a larger day is a newer run; each run starts at 02:00 and
    /// ends at 02:05 UTC.
    /// </summary>
    private static BackupRunHistoryItem Run(string runId, int day) =>
        new(runId, BackupRunStatus.Succeeded, new DateTimeOffset(2025, 1, day, 2, 0, 0, TimeSpan.Zero), new DateTimeOffset(2025, 1, day, 2, 5, 0, TimeSpan.Zero), "tamam", "db", null, 10, []);

    [Fact]
    public async Task Appends_list_newest_first_skip_a_damaged_line_and_imports_add_only_missing_runs()
    {
        using var folder = new TempFolder();
        var filePath = folder.File("history/backup-history.jsonl");
        var cloud = new RecordingCloudSync();
        var store = new JsonLinesBackupRunHistoryStore(Options.Create(new JsonLinesBackupRunHistoryStoreOptions { FilePath = filePath }), cloud);

        await store.AppendAsync(Run("run-2", 2));
        // An unterminated JSON object followed by a newline leaves one unparseable line between
        // two valid ones, which listing is expected to skip.
        await File.AppendAllTextAsync(filePath, "{\"runId\":\"yarım");
        await File.AppendAllTextAsync(filePath, "\n");
        await store.AppendAsync(Run("run-3", 3));

        Assert.Equal(["run-3", "run-2"], (await store.ListRecentAsync(10)).Select(item => item.RunId));
        Assert.Equal(["run-3"], (await store.ListRecentAsync(1)).Select(item => item.RunId));
        // Each append uploads its run once, in append order.
        Assert.Equal(["run-2", "run-3"], cloud.Uploaded);

        // RUN-2 differs from the stored run-2 only in case and run-1 appears twice, so the
        // expected count of 1 means ids match case-insensitively and duplicates within the batch
        // collapse.
        var imported = await store.ImportMissingAsync([Run("RUN-2", 2), Run("run-1", 1), Run("run-1", 1)]);

        Assert.Equal(1, imported);
        Assert.Equal(["run-3", "run-2", "run-1"], (await store.ListRecentAsync(int.MaxValue)).Select(item => item.RunId));
        // Imported runs are not uploaded; the count stays at the two appends.
        Assert.Equal(2, cloud.Uploaded.Count);
    }
}

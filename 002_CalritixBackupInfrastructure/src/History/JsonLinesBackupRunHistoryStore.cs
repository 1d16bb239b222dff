using System.Text;
using System.Text.Json;
using Calritix.Backup.Application.History;
using Calritix.Backup.Shared.History;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.History;

/// <summary>
/// Keeps the run history as JSON lines in one file: appends never rewrite earlier records, and a
/// line that cannot be read is skipped instead of hiding the rest of the history.
/// </summary>
public sealed class JsonLinesBackupRunHistoryStore : IBackupRunHistoryStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Static, so appends and imports of every instance in the process take turns on the file.
    /// </summary>
    private static readonly SemaphoreSlim Gate = new(1, 1);

    private readonly JsonLinesBackupRunHistoryStoreOptions options;
    private readonly IBackupRunHistoryCloudSync cloudSync;

    public JsonLinesBackupRunHistoryStore(
        IOptions<JsonLinesBackupRunHistoryStoreOptions> options,
        IBackupRunHistoryCloudSync cloudSync)
    {
        this.options = options.Value;
        this.cloudSync = cloudSync;
    }

    /// <summary>
    /// Writes the record locally first; the cloud catalog copy is attempted afterwards and its
    /// failure never undoes or fails the local append.
    /// </summary>
    public async Task AppendAsync(BackupRunHistoryItem item, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(item);

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await AppendLinesAsync([item], cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }

        await cloudSync.TryUploadAsync(item, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Newest first by start time; runs that started at the same moment keep the reverse of their
    /// file order. A count of zero or less gives an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<BackupRunHistoryItem>> ListRecentAsync(int count, CancellationToken cancellationToken = default)
    {
        if (count <= 0)
        {
            return Array.Empty<BackupRunHistoryItem>();
        }

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        List<BackupRunHistoryItem> items;
        try
        {
            items = await ReadAllAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }

        items.Reverse();
        return items
            .OrderByDescending(static item => item.StartedAt)
            .Take(count)
            .ToArray();
    }

    /// <summary>
    /// Adds only runs whose RunId (compared ignoring case) is neither stored nor repeated earlier in
    /// the batch. Imported runs are not sent to the cloud catalog, which is where they come from.
    /// </summary>
    public async Task<int> ImportMissingAsync(IReadOnlyCollection<BackupRunHistoryItem> items, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(items);
        if (items.Count == 0)
        {
            return 0;
        }

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var existing = await ReadAllAsync(cancellationToken).ConfigureAwait(false);
            var knownRunIds = existing
                .Select(static item => item.RunId)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var missing = items
                .Where(item => item is not null && !string.IsNullOrWhiteSpace(item.RunId) && knownRunIds.Add(item.RunId))
                .ToArray();
            if (missing.Length > 0)
            {
                await AppendLinesAsync(missing, cancellationToken).ConfigureAwait(false);
            }

            return missing.Length;
        }
        finally
        {
            Gate.Release();
        }
    }

    private async Task AppendLinesAsync(IReadOnlyCollection<BackupRunHistoryItem> items, CancellationToken cancellationToken)
    {
        var directoryPath = Path.GetDirectoryName(options.FilePath);
        if (!string.IsNullOrWhiteSpace(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        var builder = new StringBuilder();
        foreach (var item in items)
        {
            builder.Append(JsonSerializer.Serialize(item, SerializerOptions)).Append('\n');
        }

        await File.AppendAllTextAsync(options.FilePath, builder.ToString(), Encoding.UTF8, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A missing file is an empty history; blank, cut-off or foreign lines are left out.
    /// </summary>
    private async Task<List<BackupRunHistoryItem>> ReadAllAsync(CancellationToken cancellationToken)
    {
        var items = new List<BackupRunHistoryItem>();
        if (!File.Exists(options.FilePath))
        {
            return items;
        }

        var lines = await File.ReadAllLinesAsync(options.FilePath, Encoding.UTF8, cancellationToken).ConfigureAwait(false);
        foreach (var line in lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            try
            {
                var item = JsonSerializer.Deserialize<BackupRunHistoryItem>(line, SerializerOptions);
                if (item is not null && !string.IsNullOrWhiteSpace(item.RunId))
                {
                    items.Add(item);
                }
            }
            catch (JsonException)
            {
                // Yarım yazılmış veya bozuk satır atlanır; geçmişin geri kalanı okunmaya devam eder.
            }
        }

        return items;
    }
}

/*
 * Keeps retention hold records in one JSON file, each identified by its RunId, TargetId and
 * ObjectKey. Each public call first takes the static Gate and then reads the whole file. Add and
 * Remove build a new list and rewrite the file only when the count changed. Reads go through
 * TryReadAllAsync, whose null result makes updates stop without writing, while ListAllAsync turns
 * that null into an empty list.
 */
using System.Text.Json;
using Calritix.Backup.Application.Backup;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// JSON file based, survives restarts.
/// </summary>
public sealed class FileBackupRetentionHoldStore:IBackupRetentionHoldStore
{
    private readonly FileBackupRetentionHoldStoreOptions options;
    /// <summary>
    /// Web defaults write camelCase property names and match them case-insensitively on read, so
    /// the file's format depends on this setting.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions=new(JsonSerializerDefaults.Web);
    /// <summary>
    /// The gate is static, so only one operation runs at a time across every instance in the
    /// process, whatever FilePath each instance uses. It does not coordinate with other processes.
    /// </summary>
    private static readonly SemaphoreSlim Gate=new(1,1);

    public FileBackupRetentionHoldStore(IOptions<FileBackupRetentionHoldStoreOptions> options)
    {
        this.options=options.Value;
    }

    public async Task<IReadOnlyList<BackupRetentionHoldItem>> ListAllAsync(CancellationToken cancellationToken=default)
    {
        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await ReadAllAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            Gate.Release();
        }
    }

    public async Task AddAsync(IReadOnlyCollection<BackupRetentionHoldItem> items,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(items);
        // An empty batch returns before taking the gate, so the file is never touched.
        if (items.Count==0)
        {
            return;
        }

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var current=await TryReadAllAsync(cancellationToken).ConfigureAwait(false);
            if (current is null)
            {
                // The file exists but could not be opened. The new items are dropped here rather
                // than written as a list that would replace the records on disk.
                return;
            }

            // Duplicates are found by the key tuple rather than the whole record, and items within
            // one batch are checked against each other too. For example, with A on disk and a
            // batch of A, B, B, one B is appended, and the count goes from 1 to 2, so the file is
            // written.
            var set=current.Select(item=>(item.RunId,item.TargetId,item.ObjectKey)).ToHashSet();
            var next=current.ToList();
            foreach (var item in items)
            {
                if (set.Add((item.RunId,item.TargetId,item.ObjectKey)))
                {
                    next.Add(item);
                }
            }

            if (next.Count!=current.Count)
            {
                await WriteAllAsync(next,cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            Gate.Release();
        }
    }

    public async Task RemoveAsync(IReadOnlyCollection<(string RunId,string TargetId,string ObjectKey)> keys,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(keys);
        if (keys.Count==0)
        {
            return;
        }

        await Gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            var current=await TryReadAllAsync(cancellationToken).ConfigureAwait(false);
            if (current is null)
            {
                return;
            }

            // A key matches only when all three strings are equal by ordinal, case-sensitive
            // comparison. Keys that are not on disk are ignored.
            var keySet=keys.ToHashSet();
            var next=current.Where(item=>!keySet.Contains((item.RunId,item.TargetId,item.ObjectKey))).ToList();
            if (next.Count!=current.Count)
            {
                await WriteAllAsync(next,cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>
    /// A missing, unreadable or corrupt file reads as an empty list.
    /// </summary>
    private async Task<List<BackupRetentionHoldItem>> ReadAllAsync(CancellationToken cancellationToken)
    {
        return await TryReadAllAsync(cancellationToken).ConfigureAwait(false) ?? [];
    }

    /// <summary>
    /// A missing or corrupt file reads as an empty list; an unreadable file reads as null so
    /// updates leave it as it is.
    /// </summary>
    private async Task<List<BackupRetentionHoldItem>?> TryReadAllAsync(CancellationToken cancellationToken)
    {
        if (!File.Exists(options.FilePath))
        {
            return [];
        }

        try
        {
            await using var stream=File.OpenRead(options.FilePath);
            // A file holding the JSON literal null also reads as empty. Because a corrupt file
            // reads as empty too, the next AddAsync rewrites it with only the new items.
            return await JsonSerializer.DeserializeAsync<List<BackupRetentionHoldItem>>(stream,SerializerOptions,cancellationToken)
                .ConfigureAwait(false)
                ?? [];
        }
        catch (JsonException)
        {
            // Corrupt files should not block the backup pipeline.
            return [];
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private async Task WriteAllAsync(List<BackupRetentionHoldItem> items,CancellationToken cancellationToken)
    {
        // OperationCanceledException is not caught here, so cancellation reaches the caller, and
        // the finally blocks above still release the gate.
        try
        {
            var directory=Path.GetDirectoryName(options.FilePath);
            // GetDirectoryName gives an empty result for a bare file name, which leaves no
            // directory to create.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The full list goes to the side file first, so FilePath never holds a half-written
            // list.
            var temporaryFilePath=options.FilePath+".tmp";
            await using(var stream=File.Create(temporaryFilePath))
            {
                await JsonSerializer.SerializeAsync(stream,items,SerializerOptions,cancellationToken)
                    .ConfigureAwait(false);
            }

            if (File.Exists(options.FilePath))
            {
                try
                {
                    File.Replace(temporaryFilePath,options.FilePath,destinationBackupFileName: null);
                }
                catch (IOException)
                {
                    // If File.Replace throws IOException, an overwriting move is tried instead. A
                    // failure of that move is caught by the outer catch.
                    File.Move(temporaryFilePath,options.FilePath,overwrite: true);
                }
            }
            else
            {
                File.Move(temporaryFilePath,options.FilePath);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // Persisting hold state is best-effort; a later tick can retry.
        }
    }
}

/*
 * Saves one resumable run state per job as a JSON file named from the job id, and can read it back
 * or delete it. A blank job id makes every operation a no-op: FindAsync returns null, and
 * SaveAsync and DeleteAsync return without touching disk. Missing, unreadable or corrupt files
 * read as null. Failed writes and deletes are swallowed, so a failed save leaves the earlier file,
 * or none, for the next FindAsync.
 */
using System.Text.Json;
using Calritix.Backup.Application.Backup;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// Disk storage for resumable run state.
/// 
/// Limitation: by default the files are written to the local file system of the machine
/// the backup service runs on, so they are not available on another machine.
/// </summary>
public sealed class FileResumableRunStateStore:IResumableRunStateStore
{
    private readonly FileResumableRunStateStoreOptions options;
    private static readonly JsonSerializerOptions SerializerOptions=new(JsonSerializerDefaults.Web);

    public FileResumableRunStateStore(IOptions<FileResumableRunStateStoreOptions> options)
    {
        this.options=options.Value;
    }

    public async Task<ResumableRunState?> FindAsync(string jobId,CancellationToken cancellationToken=default)
    {
        if (string.IsNullOrWhiteSpace(jobId))
        {
            return null;
        }

        var filePath=GetFilePath(jobId);
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            await using var stream=File.OpenRead(filePath);
            return await JsonSerializer.DeserializeAsync<ResumableRunState>(stream,SerializerOptions,cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public async Task SaveAsync(ResumableRunState state,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(state);

        // State with a blank JobId is dropped without an error.
        if (string.IsNullOrWhiteSpace(state.JobId))
        {
            return;
        }

        try
        {
            var filePath=GetFilePath(state.JobId);
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
            var temporaryFilePath=filePath+".tmp";

            // Writing to the side file before swapping keeps a half-written state out of the file
            // FindAsync reads. If cancellation stops the write, OperationCanceledException escapes
            // the catch and only the .tmp file is left behind.
            await using(var stream=File.Create(temporaryFilePath))
            {
                await JsonSerializer.SerializeAsync(stream,state,SerializerOptions,cancellationToken).ConfigureAwait(false);
            }

            if (File.Exists(filePath))
            {
                try
                {
                    // If File.Replace throws IOException, an overwriting move is tried instead. A
                    // failure there falls to the outer catch.
                    File.Replace(temporaryFilePath,filePath,destinationBackupFileName: null);
                }
                catch (IOException)
                {
                    File.Move(temporaryFilePath,filePath,overwrite: true);
                }
            }
            else
            {
                File.Move(temporaryFilePath,filePath);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// Runs synchronously and ignores the token. The returned task is always already completed.
    /// </summary>
    public Task DeleteAsync(string jobId,CancellationToken cancellationToken=default)
    {
        if (string.IsNullOrWhiteSpace(jobId))
        {
            return Task.CompletedTask;
        }

        try
        {
            var filePath=GetFilePath(jobId);
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// jobId might be uploaded with special characters: a safe filename is produced.
    /// </summary>
    private string GetFilePath(string jobId)
    {
        // The id is split at invalid file-name characters, and the non-empty pieces are joined
        // with underscores, so "job/1" becomes "job_1". Ids that differ only in such characters
        // therefore share one file.
        var safeFileName=string.Join("_",jobId.Split(Path.GetInvalidFileNameChars(),StringSplitOptions.RemoveEmptyEntries));
        return Path.Combine(options.DirectoryPath,safeFileName+".json");
    }
}

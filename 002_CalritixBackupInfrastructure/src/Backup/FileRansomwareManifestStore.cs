/*
 * Keeps one JSON manifest per source, a dictionary of entries keyed by string, in its own file
 * under DirectoryPath. LoadAsync returns null for a missing, unreadable or corrupt file, so
 * callers see all three as having no manifest. SaveAsync writes the whole dictionary to a side
 * file and then swaps it in, ignoring I/O failures. There is no lock, so concurrent saves for one
 * source are not serialized here.
 */
using System.Text.Json;
using Calritix.Backup.Application.Backup;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Backup;

/// <summary>
/// JSON file-based persistent storage, survives restarts.
/// </summary>
public sealed class FileRansomwareManifestStore:IRansomwareManifestStore
{
    private readonly FileRansomwareManifestStoreOptions options;
    private static readonly JsonSerializerOptions SerializerOptions=new(JsonSerializerDefaults.Web);

    public FileRansomwareManifestStore(IOptions<FileRansomwareManifestStoreOptions> options)
    {
        this.options=options.Value;
    }

    public async Task<IReadOnlyDictionary<string,RansomwareManifestEntry>?> LoadAsync(string sourceId,CancellationToken cancellationToken=default)
    {
        var filePath=GetFilePath(sourceId);
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            await using var stream=File.OpenRead(filePath);
            // A file holding the JSON literal null also yields null.
            return await JsonSerializer.DeserializeAsync<Dictionary<string,RansomwareManifestEntry>>(stream,SerializerOptions,cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public async Task SaveAsync(string sourceId,IReadOnlyDictionary<string,RansomwareManifestEntry> manifest,CancellationToken cancellationToken=default)
    {
        ArgumentNullException.ThrowIfNull(manifest);

        try
        {
            // The directory is created on every save, so one that was deleted is rebuilt.
            // LoadAsync does not need it, since a missing file just returns null.
            Directory.CreateDirectory(options.DirectoryPath);
            var filePath=GetFilePath(sourceId);
            var temporaryFilePath=filePath+".tmp";

            await using(var stream=File.Create(temporaryFilePath))
            {
                await JsonSerializer.SerializeAsync(stream,manifest,SerializerOptions,cancellationToken).ConfigureAwait(false);
            }

            if (File.Exists(filePath))
            {
                try
                {
                    File.Replace(temporaryFilePath,filePath,destinationBackupFileName: null);
                }
                catch (IOException)
                {
                    // Reached when File.Replace throws IOException. An overwriting move is tried
                    // instead.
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
            // Silent failure; a failed manifest write is not fatal.
        }
    }

    /// <summary>
    /// Converts <paramref name="sourceId"/> into a safe filename (because SourceId may contain special characters).
    /// </summary>
    private string GetFilePath(string sourceId)
    {
        // Splits on characters that are invalid in file names, drops the empty pieces and joins
        // the rest with an underscore. So "a/b" and "a//b" both become "a_b" and share one file.
        var safeFileName=string.Join("_",sourceId.Split(Path.GetInvalidFileNameChars(),StringSplitOptions.RemoveEmptyEntries));
        return Path.Combine(options.DirectoryPath,safeFileName+".json");
    }
}

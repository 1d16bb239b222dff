/*
 * Stores one indented JSON manifest for each job and source pair in a configured directory, so a
 * later run can read back what an earlier run recorded. The file name is built from both ids, with
 * invalid file-name characters replaced. Read and write failures are swallowed: TryRead returns
 * null and Save does nothing. A missing, unreadable or damaged manifest therefore looks the same
 * as having none.
 */
using System.Text.Json;
using Calritix.Backup.Application.Backup;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Backup;

public sealed class FileBackupManifestStore : IFileBackupManifestStore
{
    /// <summary>
    /// Web defaults give camelCase property names when writing and case-insensitive matching when
    /// reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly FileBackupManifestStoreOptions options;

    public FileBackupManifestStore(IOptions<FileBackupManifestStoreOptions> options)
    {
        this.options = options.Value;
    }

    public FileBackupManifest? TryRead(string jobId, string sourceId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(jobId);
        ArgumentException.ThrowIfNullOrWhiteSpace(sourceId);

        try
        {
            var filePath = BuildFilePath(jobId, sourceId);
            if (!File.Exists(filePath))
            {
                return null;
            }

            var json = File.ReadAllText(filePath);
            // This can also return null when the file contains the JSON literal null.
            return JsonSerializer.Deserialize<FileBackupManifest>(json, JsonOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Save(FileBackupManifest manifest)
    {
        ArgumentNullException.ThrowIfNull(manifest);

        try
        {
            // The directory is created on every save, so the first save works, and so does a save
            // after the folder was deleted.
            Directory.CreateDirectory(options.DirectoryPath);
            var filePath = BuildFilePath(manifest.JobId, manifest.SourceId);
            var json = JsonSerializer.Serialize(manifest, JsonOptions);
            File.WriteAllText(filePath, json);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Manifest yazılamazsa yedeğin kendisi başarısız kılınmaz.
        }
    }

    private string BuildFilePath(string jobId, string sourceId)
    {
        // For example, job "a/b" and source "c" give "a_b__c.json", because '/' is an invalid
        // file-name character.
        var fileName = $"{SanitizeIdentifier(jobId)}__{SanitizeIdentifier(sourceId)}.json";
        return Path.Combine(options.DirectoryPath, fileName);
    }

    private static string SanitizeIdentifier(string value)
    {
        var invalidCharacters = Path.GetInvalidFileNameChars();
        var sanitized = new string(value.Select(c => invalidCharacters.Contains(c) ? '_' : c).ToArray());
        // An id that is blank falls back to "unknown".
        return string.IsNullOrWhiteSpace(sanitized) ? "unknown" : sanitized;
    }
}

public sealed class FileBackupManifestStoreOptions
{
    /// <summary>
    /// The default location is a folder under the service's persistent data root for Backup.
    /// </summary>
    public string DirectoryPath { get; set; } = Path.Combine(
        Calritix.Platform.Common.Paths.CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "incremental-manifests");
}

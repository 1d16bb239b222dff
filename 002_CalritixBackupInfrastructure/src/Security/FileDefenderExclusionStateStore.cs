using System.Text.Json;
using Calritix.Backup.Application.Security;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Security;

/// <summary>
/// Keeps the last exclusion attempt in one JSON file. Read and write I/O failures are swallowed,
/// so callers see null or nothing rather than an exception.
/// </summary>
public sealed class FileDefenderExclusionStateStore : IDefenderExclusionStateStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly FileDefenderExclusionStateStoreOptions options;

    public FileDefenderExclusionStateStore(IOptions<FileDefenderExclusionStateStoreOptions> options)
    {
        this.options = options.Value;
    }

    public DefenderExclusionState? TryRead()
    {
        try
        {
            if (!File.Exists(options.FilePath))
            {
                return null;
            }

            return JsonSerializer.Deserialize<DefenderExclusionState>(File.ReadAllText(options.FilePath), SerializerOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Save(DefenderExclusionState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        try
        {
            var directoryPath = Path.GetDirectoryName(options.FilePath);
            if (!string.IsNullOrWhiteSpace(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            File.WriteAllText(options.FilePath, JsonSerializer.Serialize(state, SerializerOptions));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Durum yazılamazsa bir sonraki denemede istisnalar yeniden eklenir.
        }
    }
}

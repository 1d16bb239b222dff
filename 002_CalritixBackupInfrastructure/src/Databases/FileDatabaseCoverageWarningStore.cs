using System.Text.Json;
using Calritix.Backup.Application.Databases;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Infrastructure.Databases;

/// <summary>
/// Keeps the latest database coverage check in one JSON file. Read and write I/O failures are
/// swallowed, so callers see null or nothing rather than an exception.
/// </summary>
public sealed class FileDatabaseCoverageWarningStore : IDatabaseCoverageWarningStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly FileDatabaseCoverageWarningStoreOptions options;

    public FileDatabaseCoverageWarningStore(IOptions<FileDatabaseCoverageWarningStoreOptions> options)
    {
        this.options = options.Value;
    }

    public DatabaseCoverageWarningState? TryRead()
    {
        try
        {
            if (!File.Exists(options.FilePath))
            {
                return null;
            }

            return JsonSerializer.Deserialize<DatabaseCoverageWarningState>(File.ReadAllText(options.FilePath), JsonOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Save(DatabaseCoverageWarningState state)
    {
        ArgumentNullException.ThrowIfNull(state);

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(options.FilePath))!);
            // Written beside the target first, so a reader never sees a half-written file.
            var temporaryFilePath = options.FilePath + ".tmp";
            File.WriteAllText(temporaryFilePath, JsonSerializer.Serialize(state, JsonOptions));
            File.Move(temporaryFilePath, options.FilePath, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Uyarı durumu yazılamazsa kontrolün kendisi başarısız kılınmaz.
        }
    }
}

public sealed class FileDatabaseCoverageWarningStoreOptions
{
    public string FilePath { get; set; } = Path.Combine(
        Calritix.Platform.Common.Paths.CalritixAppPaths.GetServicePersistentDataRoot("Backup"),
        "database-coverage-warnings.json");
}

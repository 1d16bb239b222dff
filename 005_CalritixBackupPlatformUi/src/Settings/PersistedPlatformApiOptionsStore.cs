/*
 * Keeps one PlatformApiOptions instance in memory and mirrors it to a JSON file in the user's
 * roaming application data folder. The same instance is served through the store interface and as
 * IOptions<PlatformApiOptions>. The constructor loads the file once, and Set replaces the
 * in-memory value before writing it. Read and write failures are logged as warnings and never
 * thrown.
 */
using System;
using System.IO;
using System.Text.Json;
using Calritix.Backup.Application.Platform;
using Calritix.Backup.Shared.Platform;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Calritix.Backup.Platform.Ui.Settings;

public sealed class PersistedPlatformApiOptionsStore : IPlatformApiOptionsStore, IOptions<PlatformApiOptions>
{
    /// <summary>
    /// Web defaults write camelCase names and match names case-insensitively on read; indentation
    /// keeps the file editable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string filePath;
    private readonly ILogger<PersistedPlatformApiOptionsStore> logger;
    /// <summary>
    /// Current and Value both return this field, so the two views always see the same instance.
    /// </summary>
    private PlatformApiOptions current;

    public PersistedPlatformApiOptionsStore(ILogger<PersistedPlatformApiOptionsStore> logger)
    {
        this.logger = logger;

        string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        filePath = Path.Combine(appData, "Calritix", "Platform.Ui", "platform-api-preferences.json");
        // The file is read only here, so later edits on disk are not seen by this instance.
        current = Load();
    }

    public PlatformApiOptions Current => current;

    public PlatformApiOptions Value => current;

    public void Set(PlatformApiOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // Assigned before Save, so a failed write still changes what Current and Value return for
        // the rest of the run.
        current = options;
        Save(options);
    }

    private PlatformApiOptions Load()
    {
        try
        {
            // A missing file is the normal first-run case and returns defaults without logging.
            if (!File.Exists(filePath))
            {
                return new PlatformApiOptions();
            }

            using FileStream stream = File.OpenRead(filePath);
            PlatformApiOptions? loaded = JsonSerializer.Deserialize<PlatformApiOptions>(stream, JsonOptions);
            // A file holding the JSON literal null deserializes to null and also falls back to
            // defaults.
            return loaded ?? new PlatformApiOptions();
        }
        catch (Exception exception)
        {
            // Invalid JSON or a denied read ends here, so construction never fails because of the
            // file.
            logger.LogWarning(exception, "Platform API tercihleri dosyadan okunamadı - varsayılan değerler kullanılıyor.");
            return new PlatformApiOptions();
        }
    }

    private void Save(PlatformApiOptions options)
    {
        try
        {
            // Creates the whole folder chain if it is absent and does nothing if it already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

            using FileStream stream = File.Create(filePath);
            JsonSerializer.Serialize(stream, options, JsonOptions);
        }
        catch (Exception exception)
        {
            // Errors are only logged, so Set never throws because of the disk.
            logger.LogWarning(exception, "Platform API tercihleri dosyaya kaydedilemedi.");
        }
    }
}

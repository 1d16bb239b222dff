/*
 * Saves and loads the UI theme choice as indented JSON in theme-preferences.json, inside the
 * product's application-data folder. The web serializer defaults write the property as themeMode.
 * Loading falls back to Light.
 */
using System.Text.Json;
using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Shared.Ui;

public sealed class ThemePreferenceStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string filePath;

    /// <summary>
    /// Throws for a null or blank folder name; only the path is fixed here, and no file is touched
    /// until a load or save.
    /// </summary>
    public ThemePreferenceStore(string productFolderName)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(productFolderName);
        filePath = Path.Combine(
            CalritixAppPaths.GetApplicationDataRoot(productFolderName),
            "theme-preferences.json");
    }

    public async Task<UiThemeMode> LoadAsync(CancellationToken cancellationToken = default)
    {
        // A missing file, or JSON that reads as null, gives Light, while malformed JSON throws
        // from the serializer.
        if (!File.Exists(filePath))
        {
            return UiThemeMode.Light;
        }

        await using var stream = File.OpenRead(filePath);
        var settings = await JsonSerializer.DeserializeAsync<ThemePreference>(
            stream,
            JsonOptions,
            cancellationToken).ConfigureAwait(false);

        return settings?.ThemeMode ?? UiThemeMode.Light;
    }

    public async Task SaveAsync(
        UiThemeMode themeMode,
        CancellationToken cancellationToken = default)
    {
        // The folder is created first because File.Create fails without it; File.Create then
        // truncates any earlier file.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);

        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(
            stream,
            new ThemePreference(themeMode),
            JsonOptions,
            cancellationToken).ConfigureAwait(false);
    }
}

public sealed record ThemePreference(UiThemeMode ThemeMode);

/*
 * Persists the sign-in screen's remembered email and remember-me flag as indented JSON in a file
 * under the application data root, using the web serializer defaults for property naming.
 */
using System.IO;
using System.Text.Json;
using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Platform.Ui.Authentication;

public sealed class LoginPreferenceStore
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string filePath;

    public LoginPreferenceStore()
    {
        filePath = Path.Combine(CalritixAppPaths.GetApplicationDataRoot("Platform.Ui"), "login-preferences.json");
    }

    public async Task<LoginPreference> LoadAsync(CancellationToken cancellationToken = default)
    {
        // A missing file or a file that holds JSON null yields an empty preference with
        // remember-me off, while malformed JSON throws to the caller.
        if (!File.Exists(filePath))
        {
            return new LoginPreference(null, false);
        }

        await using var stream = File.OpenRead(filePath);
        var preference = await JsonSerializer.DeserializeAsync<LoginPreference>(stream, JsonOptions, cancellationToken);
        return preference ?? new LoginPreference(null, false);
    }

    public async Task SaveAsync(LoginPreference preference, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(preference);
        // The folder is created first, and File.Create then replaces any earlier file contents.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, preference, JsonOptions, cancellationToken);
    }
}

public sealed record LoginPreference(string? EmailAddress, bool RememberMe);

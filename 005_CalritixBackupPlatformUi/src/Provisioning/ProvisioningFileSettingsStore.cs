using System.IO;
using System.Text.Json;
using Calritix.Platform.Common.Paths;

namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// Keeps the settings screen's provisioning values on this machine, so they are shown again the
/// next time the screen opens. This is the plain local copy, not the encrypted file handed to the
/// clients.
/// </summary>
public sealed class ProvisioningFileSettingsStore
{
    /// <summary>
    /// Web defaults write camelCase names and read property names case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string filePath;

    public ProvisioningFileSettingsStore()
    {
        filePath = Path.Combine(CalritixAppPaths.GetApplicationDataRoot("Platform.Ui"), "provisioning-settings.json");
    }

    public async Task<ProvisioningFileSettings> LoadAsync(CancellationToken cancellationToken = default)
    {
        // A missing file, or one holding JSON null, gives empty sections. Malformed JSON throws to
        // the caller.
        if (!File.Exists(filePath))
        {
            return new ProvisioningFileSettings();
        }

        await using var stream = File.OpenRead(filePath);
        var settings = await JsonSerializer.DeserializeAsync<ProvisioningFileSettings>(stream, JsonOptions, cancellationToken);
        return settings ?? new ProvisioningFileSettings();
    }

    public async Task SaveAsync(ProvisioningFileSettings settings, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(settings);
        // The folder may not exist before the first save; File.Create overwrites any earlier file.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, settings, JsonOptions, cancellationToken);
    }
}

using System.Text.Json;

using Calritix.Backup.Infrastructure.Provisioning;

namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// Builds the content of calritix-provisioning.enc from the settings screen's values: the settings
/// as JSON, encrypted under the product's master key (MasterKeyProvider) in the format that the
/// clients' ProvisioningSettingsReader opens (ProvisioningFileFormat).
/// </summary>
public static class ProvisioningEncrypterService
{
    public static string CreateEncFileContent(ProvisioningFileSettings settings)
        => CreateEncFileContent(settings, MasterKeyProvider.Value);

    internal static string CreateEncFileContent(ProvisioningFileSettings settings, string masterKeyBase64)
    {
        ArgumentNullException.ThrowIfNull(settings);

        var json = JsonSerializer.Serialize(settings, ProvisioningFileFormat.SerializerOptions);
        return ProvisioningFileFormat.Encrypt(json, masterKeyBase64);
    }
}

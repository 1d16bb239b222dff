namespace Calritix.Backup.Infrastructure.Provisioning;

public sealed class ProvisioningSettingsReaderOptions
{
    /// <summary>
    /// The file is placed in the application's root folder at setup.
    /// </summary>
    public string FilePath { get; set; } = Path.Combine(AppContext.BaseDirectory, ProvisioningFileFormat.FileName);

    /// <summary>
    /// The product's master key (Base64), the same one the console's MasterKeyProvider holds. The
    /// host sets it; while it is unset the file reads as absent.
    /// </summary>
    public string? MasterKey { get; set; }
}

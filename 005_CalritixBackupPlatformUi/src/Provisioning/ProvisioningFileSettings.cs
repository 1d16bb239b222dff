namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// Everything the settings screen writes into calritix-provisioning.enc, one section per channel.
/// The same object is kept locally by <see cref="ProvisioningFileSettingsStore"/> so the screen
/// shows the last values again; every section defaults to an empty one, never null.
/// </summary>
public sealed record ProvisioningFileSettings
{
    public ProvisioningGeneralSettings General { get; init; } = new();

    public ProvisioningEmailSettings Email { get; init; } = new();

    public ProvisioningStorageSettings Storage { get; init; } = new();

    public ProvisioningSmsSettings Sms { get; init; } = new();

    public ProvisioningWhatsAppSettings WhatsApp { get; init; } = new();
}

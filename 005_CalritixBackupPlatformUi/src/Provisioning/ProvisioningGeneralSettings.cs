namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// Platform connection and product values of the provisioning file. KillSwitchPolicy is the enum
/// name as text, so the clients read it without the console's enum type.
/// </summary>
public sealed record ProvisioningGeneralSettings
{
    public string PlatformApiBaseUrl { get; init; } = string.Empty;

    public string PlatformApiKey { get; init; } = string.Empty;

    public string ActivationPublicKeyPem { get; init; } = string.Empty;

    public string KillSwitchPolicy { get; init; } = string.Empty;

    public int KillSwitchMaxConsecutiveFailuresBeforeStop { get; init; }

    public string VelopackUpdateFeedUrl { get; init; } = string.Empty;

    public string ProductCode { get; init; } = string.Empty;

    public string ProductVersion { get; init; } = string.Empty;

    /// <summary>
    /// Falls back to 30 days when a file written before this value existed is read.
    /// </summary>
    public int BackupRetentionHoldDays { get; init; } = 30;
}

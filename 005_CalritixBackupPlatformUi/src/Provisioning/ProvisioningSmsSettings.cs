namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// SMS account of the clients. Its API key is also the key of the WhatsApp channel.
/// </summary>
public sealed record ProvisioningSmsSettings
{
    public bool Enabled { get; init; }

    public string ApiKey { get; init; } = string.Empty;

    public string SenderName { get; init; } = string.Empty;
}

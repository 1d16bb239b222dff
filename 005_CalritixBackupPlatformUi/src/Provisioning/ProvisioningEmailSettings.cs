namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// SMTP account the clients send their notification e-mails through.
/// </summary>
public sealed record ProvisioningEmailSettings
{
    public bool Enabled { get; init; }

    public string SmtpHost { get; init; } = string.Empty;

    public int SmtpPort { get; init; }

    public bool UseSsl { get; init; }

    public string Username { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string From { get; init; } = string.Empty;
}

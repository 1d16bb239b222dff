namespace Calritix.Backup.Platform.Ui.Provisioning;

/// <summary>
/// SMTP account the clients send their notification e-mails through. The defaults are the settings
/// screen's first-run values, shown while nothing has been saved yet.
/// </summary>
public sealed record ProvisioningEmailSettings
{
    public bool Enabled { get; init; } = true;

    public string SmtpHost { get; init; } = string.Empty;

    public int SmtpPort { get; init; } = 587;

    public bool UseSsl { get; init; } = true;

    public string Username { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string From { get; init; } = string.Empty;
}

/*
 * Immutable SMTP settings record for sending OTP emails; sending stays off unless Enabled is set.
 */
namespace Calritix.Backup.Platform.Ui.Settings;

public sealed record PlatformOtpEmailSettings
{
    public bool Enabled { get; init; }

    public string SmtpHost { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to 587, the standard SMTP submission port.
    /// </summary>
    public int SmtpPort { get; init; } = 587;

    public bool UseSsl { get; init; } = true;

    public string UserName { get; init; } = string.Empty;

    public string Password { get; init; } = string.Empty;

    public string FromAddress { get; init; } = string.Empty;
}

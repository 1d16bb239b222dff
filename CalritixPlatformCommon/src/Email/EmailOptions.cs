namespace Calritix.Platform.Common.Email;

/// <summary>
/// E-mail notification settings: sender identity, branding, which events are mailed, the default
/// recipients and the SMTP server. Off by default.
/// </summary>
public sealed class EmailOptions
{
    public bool IsEnabled { get; set; }

    public EmailProviderKind Provider { get; set; } = EmailProviderKind.Smtp;

    public string FromAddress { get; set; } = string.Empty;

    public string FromDisplayName { get; set; } = string.Empty;

    public string ReplyToAddress { get; set; } = string.Empty;

    public string ProductDisplayName { get; set; } = string.Empty;

    public string CompanyDisplayName { get; set; } = string.Empty;

    /// <summary>Optional logo file attached inline; empty means the built-in logo.</summary>
    public string BrandLogoFilePath { get; set; } = string.Empty;

    public bool NotifyOnSuccess { get; set; }

    public bool NotifyOnPartialSuccess { get; set; } = true;

    public bool NotifyOnFailure { get; set; } = true;

    public bool NotifyOnConfigurationChange { get; set; } = true;

    public bool NotifyOnDatabaseListChange { get; set; } = true;

    public List<EmailRecipient> DefaultRecipients { get; set; } = [];

    public SmtpEmailSettings Smtp { get; set; } = new();
}

/// <summary>
/// SMTP server and credentials; UserName and Password are used only with UsernamePassword.
/// </summary>
public sealed class SmtpEmailSettings
{
    public string Host { get; set; } = string.Empty;

    public int Port { get; set; } = 587;

    public EmailSecurityMode SecurityMode { get; set; } = EmailSecurityMode.StartTls;

    public EmailAuthenticationMode AuthenticationMode { get; set; } = EmailAuthenticationMode.UsernamePassword;

    public string? UserName { get; set; }

    public string? Password { get; set; }
}

/// <summary>
/// How the SMTP connection is secured, in the terms of MailKit's SecureSocketOptions.
/// </summary>
public enum EmailSecurityMode
{
    /// <summary>Plain connection.</summary>
    None,
    /// <summary>Chosen by port: SSL on 465, STARTTLS when offered elsewhere.</summary>
    Auto,
    /// <summary>TLS from the first byte (usually port 465).</summary>
    SslOnConnect,
    /// <summary>STARTTLS, required.</summary>
    StartTls,
    /// <summary>STARTTLS when the server offers it, otherwise plain.</summary>
    StartTlsWhenAvailable
}

public enum EmailAuthenticationMode
{
    None,
    UsernamePassword
}

/// <summary>
/// Mail services with SMTP presets; Smtp is a manually configured server.
/// </summary>
public enum EmailProviderKind
{
    Smtp,
    GoDaddy,
    Office365,
    Google,
    Yandex
}

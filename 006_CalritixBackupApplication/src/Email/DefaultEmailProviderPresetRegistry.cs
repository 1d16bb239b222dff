/*
 * Provides built-in SMTP settings for each supported email provider kind from a static dictionary
 * that is built once. List copies every preset into a new array, and Get returns one preset by
 * kind and throws KeyNotFoundException for a kind with no entry.
 */
using System.Collections.Generic;
using System.Linq;
using Calritix.Platform.Common.Email;

namespace Calritix.Backup.Application.Email;

/// <summary>
/// Only the provider, display name and SMTP defaults are required; help text defaults to empty and
/// both flags default to false.
/// </summary>
public sealed record EmailProviderPreset(
    EmailProviderKind Provider,
    string DisplayName,
    SmtpEmailSettings SmtpDefaults,
    string HelpText = "",
    bool RequiresAppPassword = false,
    bool SupportsOAuth2 = false);

public sealed class DefaultEmailProviderPresetRegistry : IEmailProviderPresetRegistry
{
    /// <summary>
    /// GoDaddy, Office 365 and Google use port 587 with StartTls, and Yandex uses 465 with TLS from
    /// connect. Google passes its flags by position, which makes it the only preset with
    /// RequiresAppPassword true; Google and Office 365 both support OAuth2. The plain SMTP entry
    /// takes a default-constructed SmtpEmailSettings, so its host and port are whatever that type
    /// starts with.
    /// </summary>
    private static readonly IReadOnlyDictionary<EmailProviderKind, EmailProviderPreset> Presets =
        new Dictionary<EmailProviderKind, EmailProviderPreset>
        {
            [EmailProviderKind.Smtp] = new(EmailProviderKind.Smtp, "Standart SMTP", new SmtpEmailSettings()),
            [EmailProviderKind.GoDaddy] = new(
                EmailProviderKind.GoDaddy,
                "GoDaddy",
                new SmtpEmailSettings { Host = "smtpout.secureserver.net", Port = 587, SecurityMode = EmailSecurityMode.StartTls },
                "GoDaddy posta hesapları için SMTP kullanılır."),
            [EmailProviderKind.Office365] = new(
                EmailProviderKind.Office365,
                "Office 365",
                new SmtpEmailSettings { Host = "smtp.office365.com", Port = 587, SecurityMode = EmailSecurityMode.StartTls },
                "Modern kiracılarda uygulama parolası veya OAuth 2.0 tercih edilmelidir.",
                SupportsOAuth2: true),
            [EmailProviderKind.Google] = new(
                EmailProviderKind.Google,
                "Google",
                new SmtpEmailSettings { Host = "smtp.gmail.com", Port = 587, SecurityMode = EmailSecurityMode.StartTls },
                "Google hesapları için uygulama parolası veya OAuth 2.0 kullanılmalıdır.",
                true,
                true),
            [EmailProviderKind.Yandex] = new(
                EmailProviderKind.Yandex,
                "Yandex",
                new SmtpEmailSettings { Host = "smtp.yandex.com", Port = 465, SecurityMode = EmailSecurityMode.SslOnConnect },
                "Yandex posta kutusunda SMTP erişimi açık olmalıdır.")
        };

    public IReadOnlyCollection<EmailProviderPreset> List() =>
        Presets.Values.ToArray();

    public EmailProviderPreset Get(EmailProviderKind provider) => Presets[provider];
}

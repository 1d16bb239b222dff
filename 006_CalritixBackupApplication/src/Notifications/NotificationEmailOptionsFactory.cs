/*
 * Builds the email settings used for notifications by taking the SMTP server from the provisioning
 * file and everything else from configuration. When provisioning supplies no enabled email
 * settings, callers get null and must decide on a fallback themselves. The security mode is
 * derived from the provisioning SSL flag and port, and authentication is switched on only when a
 * user name is present.
 */
using Calritix.Backup.Application.Provisioning;
using Calritix.Platform.Common.Email;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Konfigürasyondaki e-posta ayarlarıyla provizyon dosyasındaki postane sunucusunu
/// birleştirip tek effective <see cref="EmailOptions"/> üretir.
/// </summary>
public static class NotificationEmailOptionsFactory
{
    /// <summary>
    /// Provizyon e-posta ayarları mevcut ve etkinse, SMTP sunucusunu ve (tanımlıysa)
    /// göndericiyi provizyondan alır, diğer ayarları konfigürasyondan korur; aksi halde
    /// <c>null</c> döner.
    /// </summary>
    public static EmailOptions? TryBuildEffectiveOptions(EmailOptions configured, IProvisioningSettingsReader provisioningReader)
    {
        var provisioning = provisioningReader.TryReadEmailSettings();
        // A missing or disabled provisioning entry means there is no effective server, so null is
        // returned rather than the configured options.
        if (provisioning is null || provisioning.Enabled == false)
        {
            return null;
        }

        // IsEnabled is forced to true here regardless of the configured value, because reaching
        // this point means provisioning enabled email. The sender address comes from provisioning
        // only when it is non-blank; a blank user name selects no authentication.
        return new EmailOptions
        {
            IsEnabled = true,
            Provider = configured.Provider,
            FromAddress = string.IsNullOrWhiteSpace(provisioning.From) ? configured.FromAddress : provisioning.From,
            FromDisplayName = configured.FromDisplayName,
            ReplyToAddress = configured.ReplyToAddress,
            ProductDisplayName = configured.ProductDisplayName,
            CompanyDisplayName = configured.CompanyDisplayName,
            BrandLogoFilePath = configured.BrandLogoFilePath,
            NotifyOnSuccess = configured.NotifyOnSuccess,
            NotifyOnPartialSuccess = configured.NotifyOnPartialSuccess,
            NotifyOnFailure = configured.NotifyOnFailure,
            DefaultRecipients = configured.DefaultRecipients,
            Smtp = new SmtpEmailSettings
            {
                Host = provisioning.SmtpHost,
                Port = provisioning.SmtpPort,
                SecurityMode = ResolveSecurityMode(provisioning),
                AuthenticationMode = string.IsNullOrWhiteSpace(provisioning.Username)
                    ? EmailAuthenticationMode.None
                    : EmailAuthenticationMode.UsernamePassword,
                UserName = provisioning.Username,
                Password = provisioning.Password
            }
        };
    }

    /// <summary>
    /// SSL off always yields no transport security, whatever the port.
    /// </summary>
    private static EmailSecurityMode ResolveSecurityMode(ProvisioningEmailSettings provisioning)
    {
        if (provisioning.UseSsl == false)
        {
            return EmailSecurityMode.None;
        }

        // Port 465 expects TLS from the first byte, so it gets SslOnConnect; any other port with
        // SSL on, such as 587, upgrades with StartTls.
        return provisioning.SmtpPort == 465
            ? EmailSecurityMode.SslOnConnect
            : EmailSecurityMode.StartTls;
    }
}

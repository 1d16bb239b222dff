/*
 * Emails a plain-text crash report for a host and swallows every error so that the caller's crash
 * path is never interrupted. Sending options come from NotificationEmailOptionsFactory applied to
 * a fresh EmailOptions and the provisioning reader. If no options can be built, nothing is sent.
 * Recipients are the provisioning username, when it looks like an address, plus the activated
 * user's email when it differs. If neither exists, the method returns quietly.
 */
using Calritix.Backup.Application.Provisioning;
using Calritix.Platform.ActivationClient;
using Calritix.Platform.Common.Email;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// Host'un beklenmeyen bir istisna nedeniyle çöküşünü e-posta ile bildiren servis.
/// Alıcılar: yönetici e-posta hesabı ve (farklıysa) etkinleştirilmiş kullanıcının adresi.
/// Best-effort: ne olursa olsun çökme akışını engellemez.
/// </summary>
public sealed class CrashNotificationService : ICrashNotificationService
{
    private readonly IEmailSender emailSender;
    private readonly IProvisioningSettingsReader provisioningReader;
    private readonly IServiceActivationInfoStore activationInfoStore;

    public CrashNotificationService(IEmailSender emailSender, IProvisioningSettingsReader provisioningReader,
        IServiceActivationInfoStore activationInfoStore)
    {
        this.emailSender = emailSender;
        this.provisioningReader = provisioningReader;
        this.activationInfoStore = activationInfoStore;
    }

    /// <inheritdoc />
    public async Task NotifyCrashAsync(string hostName, Exception exception,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Read separately from the options build; it is used only to get the admin address
            // from Username.
            ProvisioningEmailSettings? provisioningSettings = provisioningReader.TryReadEmailSettings();
            EmailOptions? options = NotificationEmailOptionsFactory.TryBuildEffectiveOptions(
                new EmailOptions(), provisioningReader);
            if (options is null)
                return; // geçerli e-posta ayarı yok

            List<EmailRecipient> recipients = [];

            string? adminEmail = provisioningSettings?.Username;
            // A username with no '@' is treated as not being an address and is skipped.
            if (!string.IsNullOrWhiteSpace(adminEmail) && adminEmail.Contains('@', StringComparison.Ordinal))
                recipients.Add(new EmailRecipient(adminEmail));

            string? activatedUserEmail = activationInfoStore.TryRead()?.ActivatedUserEmail;
            // The activated address is not checked for '@'. It is compared against the raw
            // username even when that username was rejected, and addresses that differ only in
            // letter case produce a single recipient.
            if (!string.IsNullOrWhiteSpace(activatedUserEmail)
                && !string.Equals(activatedUserEmail, adminEmail, StringComparison.OrdinalIgnoreCase))
            {
                recipients.Add(new EmailRecipient(activatedUserEmail));
            }

            // With no recipients nothing is sent, even though valid options exist.
            if (recipients.Count == 0)
                return;

            EmailMessage message = new()
            {
                Subject = $"{options.ProductDisplayName} - {hostName} beklenmeyen şekilde çöktü",
                Body = BuildBody(hostName, exception),
                IsBodyHtml = false,
                Recipients = recipients,
            };

            await emailSender.SendAsync(options, message, cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // Host zaten ölüyor olabilir — hiçbir hata çöküş kaydını/çıkışını engellememeli.
        }
    }

    /// <summary>
    /// Builds the plain-text body from the local time with its UTC offset, the machine name and
    /// exception.ToString(), which carries the type, message, stack trace and inner exceptions.
    /// </summary>
    private static string BuildBody(string hostName, Exception exception) =>
        $"{hostName} beklenmeyen bir istisna nedeniyle çöktü ya da gözlemlenmeyen bir arka plan " +
        $"hatası oluştu.{Environment.NewLine}{Environment.NewLine}" +
        $"Zaman: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss zzz}{Environment.NewLine}" +
        $"Makine: {Environment.MachineName}{Environment.NewLine}{Environment.NewLine}" +
        $"Detay:{Environment.NewLine}{exception}";
}

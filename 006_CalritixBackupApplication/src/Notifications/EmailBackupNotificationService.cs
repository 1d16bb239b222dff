/*
 * Builds and sends HTML notification emails for three events: a finished backup run, a change to a
 * configured entity, and a change in the set of databases found on a source's server. Each public
 * method follows the same path. It validates arguments, applies the switches in the
 * configuration's Email options, and keeps recipients with non-blank addresses. It then gets SMTP
 * options from NotificationEmailOptionsFactory through the provisioning reader, renders subject
 * and body, attaches the logo file when one exists, and hands the message to the email sender. The
 * three body builders share one table-based layout and pass dynamic text through Html. The logo is
 * either an inline attachment referenced by content id or an embedded data URI, and the two logo
 * helpers must apply the same file test.
 */
using System.Net;
using System.Text;
using Calritix.Backup.Application.Backup;
using Calritix.Backup.Application.Provisioning;
using Calritix.Platform.ActivationClient;
using Microsoft.Extensions.Logging;
using Calritix.Backup.Shared.Backup;
using Calritix.Backup.Shared.Configuration;
using Calritix.Platform.Common.Email;
using Calritix.Platform.Common.Localization;

namespace Calritix.Backup.Application.Notifications;

/// <summary>
/// The three injected collaborators are the only instance state, and every rendering helper is
/// static, so separate notification calls write no shared state.
/// </summary>
public sealed class EmailBackupNotificationService : IBackupNotificationService
{
    /// <summary>
    /// Content id carried by the attachment from CreateLogoAttachment; CreateLogoHtml repeats this
    /// exact value as a literal after cid:, so changing one without the other leaves the inline
    /// image unresolved.
    /// </summary>
    private const string LogoContentId = "calritix-chrono-backup-logo";

    /// <summary>
    /// Every public method ends with a single SendAsync call on this sender, passing its
    /// cancellation token through.
    /// </summary>
    private readonly IEmailSender emailSender;
    /// <summary>
    /// Used only as an argument to NotificationEmailOptionsFactory.TryBuildEffectiveOptions,
    /// together with the configuration's Email options, to obtain the SMTP settings.
    /// </summary>
    private readonly IProvisioningSettingsReader provisioningReader;
    /// <summary>
    /// Read only by NotifyBackupCompletedAsync, to find a fallback recipient for failed runs when
    /// no configured recipient has an address.
    /// </summary>
    private readonly IServiceActivationInfoStore activationInfoStore;

    public EmailBackupNotificationService(IEmailSender emailSender, IProvisioningSettingsReader provisioningReader, IServiceActivationInfoStore activationInfoStore)
    {
        this.emailSender = emailSender;
        this.provisioningReader = provisioningReader;
        this.activationInfoStore = activationInfoStore;
    }

    /// <summary>
    /// Sends the run-result email. A failed run is the only case that can be mailed while
    /// Email.IsEnabled is false, and the only one that can fall back to the activated user's
    /// address. Unlike the other two notifications, missing SMTP options raise an exception here
    /// instead of returning quietly.
    /// </summary>
    public async Task NotifyBackupCompletedAsync(
        BackupConfiguration configuration,
        BackupRunResult result,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(result);

        bool isFailedRun = result.Status == BackupRunStatus.Failed;
        // Mail is skipped when the per-status switch from ShouldNotify is off, or when email is
        // disabled and the run did not fail. Traced: Failed with NotifyOnFailure true and
        // IsEnabled false continues; Succeeded with NotifyOnSuccess true and IsEnabled false
        // stops; Cancelled always stops because ShouldNotify returns false for it.
        if (!ShouldNotify(configuration.Email, result.Status) || !configuration.Email.IsEnabled && !isFailedRun)
        {
            return;
        }

        // Blank or whitespace-only addresses are dropped; duplicates and order are kept as
        // configured.
        List<EmailRecipient> recipients = configuration.Email.DefaultRecipients
            .Where(recipient => !string.IsNullOrWhiteSpace(recipient.Address))
            .ToList();

        // With no usable configured address and a failed run, the address recorded at activation
        // becomes a single To recipient. TryRead may yield null, which the null-conditional access
        // turns into no recipient.
        if (recipients.Count == 0 && isFailedRun)
        {
            string? activatedUserEmail = activationInfoStore.TryRead()?.ActivatedUserEmail;
            if (!string.IsNullOrWhiteSpace(activatedUserEmail))
            {
                recipients.Add(new EmailRecipient(activatedUserEmail, null, EmailRecipientKind.To));
            }
        }

        // Still empty means there is nobody to tell, so the result is dropped without an error.
        if (recipients.Count == 0)
        {
            return;
        }

        // Null means the factory could not produce SMTP settings from the Email options and the
        // provisioning reader.
        EmailOptions? options = NotificationEmailOptionsFactory.TryBuildEffectiveOptions(
            configuration.Email,
            this.provisioningReader);

        // The only path that throws on absent SMTP options; the exception text points to the
        // provisioning file expected to hold the server settings.
        if (options is null)
        {
            throw new InvalidOperationException(
                "SMTP sunucu bilgileri provizyon dosyasından (calritix-provisioning.enc) okunamadı. Bu dosya kurulum sırasında uygulamanın kök dizinine yerleştirilmelidir.");
        }

        // The body is a full HTML document, so IsBodyHtml has to stay true or mail clients would
        // show raw markup.
        var message = new EmailMessage
        {
            Subject = CreateSubject(GetProductDisplayName(configuration.Email), result),
            Body = CreateHtmlBody(configuration.Email, result),
            IsBodyHtml = true,
            Recipients = recipients
        };

        // Added only when the logo file exists; CreateLogoHtml applies the same test, so the
        // body's cid reference and the attachment appear together.
        EmailAttachment? logoAttachment = CreateLogoAttachment(configuration.Email);

        if (logoAttachment is not null)
        {
            message.Attachments.Add(logoAttachment);
        }

        // ConfigureAwait(false) drops any captured synchronization context; nothing after the send
        // relies on it.
        await this.emailSender.SendAsync(options, message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends a notice that an entity was created, updated or deleted. Both IsEnabled and
    /// NotifyOnConfigurationChange must be true, there is no activation-address fallback, and
    /// missing SMTP options end the call silently.
    /// </summary>
    public async Task NotifyConfigurationChangedAsync(
        BackupConfiguration configuration,
        ConfigurationChangeNotice notice,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(notice);

        if (!configuration.Email.IsEnabled || !configuration.Email.NotifyOnConfigurationChange)
        {
            return;
        }

        List<EmailRecipient> recipients = configuration.Email.DefaultRecipients
            .Where(recipient => !string.IsNullOrWhiteSpace(recipient.Address))
            .ToList();

        if (recipients.Count == 0)
        {
            return;
        }

        EmailOptions? options = NotificationEmailOptionsFactory.TryBuildEffectiveOptions(
            configuration.Email,
            this.provisioningReader);

        // Absent SMTP settings return here without an exception, so the caller of a configuration
        // change sees no mail error.
        if (options is null)
        {
            return;
        }

        var message = new EmailMessage
        {
            Subject = CreateConfigChangeSubject(GetProductDisplayName(configuration.Email), notice),
            Body = CreateConfigChangeHtmlBody(configuration.Email, notice),
            IsBodyHtml = true,
            Recipients = recipients
        };

        EmailAttachment? logoAttachment = CreateLogoAttachment(configuration.Email);

        if (logoAttachment is not null)
        {
            message.Attachments.Add(logoAttachment);
        }

        await this.emailSender.SendAsync(options, message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reports databases that appeared on, or disappeared from, the server behind a database
    /// source. It needs IsEnabled and NotifyOnDatabaseListChange, and it returns early when both
    /// name lists are empty, before recipients or SMTP options are looked up.
    /// </summary>
    public async Task NotifyDatabaseListChangedAsync(
        BackupConfiguration configuration,
        string sourceName,
        IReadOnlyList<string> newDatabaseNames,
        IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(newDatabaseNames);
        ArgumentNullException.ThrowIfNull(missingDatabaseNames);
        ArgumentNullException.ThrowIfNull(affectedJobNames);

        // Both the global switch and the database-list switch must be on.
        if (!configuration.Email.IsEnabled || !configuration.Email.NotifyOnDatabaseListChange)
        {
            return;
        }

        // No change in either direction means no mail; this check comes before the recipient and
        // option lookups.
        if (newDatabaseNames.Count == 0 && missingDatabaseNames.Count == 0)
        {
            return;
        }

        List<EmailRecipient> recipients = configuration.Email.DefaultRecipients
            .Where(recipient => !string.IsNullOrWhiteSpace(recipient.Address))
            .ToList();

        if (recipients.Count == 0)
        {
            return;
        }

        EmailOptions? options = NotificationEmailOptionsFactory.TryBuildEffectiveOptions(
            configuration.Email,
            this.provisioningReader);

        if (options is null)
        {
            return;
        }

        string productName = GetProductDisplayName(configuration.Email);
        bool hasMissing = missingDatabaseNames.Count > 0;
        bool hasNew = newDatabaseNames.Count > 0;

        // Missing names take priority in the wording: missing plus new gives the combined
        // list-changed subject, missing only gives the not-found subject, new only gives the
        // new-database subject. The headline in CreateDatabaseListChangedHtmlBody repeats this
        // three-way choice, and the subject is plain text, so names go in unencoded.
        string subject = hasMissing
            ? hasNew
                ? $"{productName} - Veritabanı listesi değişti: {sourceName}"
                : $"{productName} - Veritabanı bulunamadı: {sourceName}"
            : $"{productName} - Yeni veritabanı tespit edildi: {sourceName}";

        var message = new EmailMessage
        {
            Subject = subject,
            Body = CreateDatabaseListChangedHtmlBody(
                configuration.Email,
                sourceName,
                newDatabaseNames,
                missingDatabaseNames,
                affectedJobNames),
            IsBodyHtml = true,
            Recipients = recipients
        };

        EmailAttachment? logoAttachment = CreateLogoAttachment(configuration.Email);

        if (logoAttachment is not null)
        {
            message.Attachments.Add(logoAttachment);
        }

        await this.emailSender.SendAsync(options, message, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Renders the database-change body: missing databases first with the jobs that use them, then
    /// new databases with a hint on adding them to a source. Example: missing ["Sales"], new [] and
    /// affected ["Nightly"] gives a red attention badge, the not-found headline, one list item and
    /// a line naming Nightly, with no new-database section.
    /// </summary>
    private static string CreateDatabaseListChangedHtmlBody(
        EmailOptions options,
        string sourceName,
        IReadOnlyList<string> newDatabaseNames,
        IReadOnlyList<string> missingDatabaseNames,
        IReadOnlyList<string> affectedJobNames)
    {
        bool hasMissing = missingDatabaseNames.Count > 0;
        bool hasNew = newDatabaseNames.Count > 0;

        // Red when anything is missing, amber when the change is only additions; the badge text
        // follows the same split.
        string statusColor = hasMissing ? "#C42B1C" : "#F59E0B";
        string headline = hasMissing
            ? hasNew
                ? "Veritabanı listesinde değişiklik var"
                : "Seçili bir veritabanı artık sunucuda bulunamıyor"
            : "Sunucuda yeni bir veritabanı görüldü";
        string badge = hasMissing ? "Dikkat" : "Bilgi";

        // Whether this image references an attachment depends on the same file check
        // CreateLogoAttachment makes.
        string logoImage = CreateLogoHtml(options);

        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"tr\">");
        html.AppendLine("<body style=\"margin:0;background:#f5f5f5;font-family:Segoe UI,Arial,sans-serif;color:#242424;\">");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"background:#f5f5f5;padding:28px 0;\">");
        html.AppendLine("<tr><td align=\"center\">");
        html.AppendLine("<table role=\"presentation\" width=\"640\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:640px;max-width:94%;background:#ffffff;border:1px solid #e0e0e0;border-radius:8px;overflow:hidden;\">");
        html.AppendLine("<tr><td style=\"padding:24px 28px;border-bottom:1px solid #eeeeee;\">");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\"><tr>");
        html.AppendLine($"<td style=\"width:52px;vertical-align:middle;\">{logoImage}</td>");
        // Company and product names come from options, so both are encoded before insertion.
        html.AppendLine($"<td style=\"vertical-align:middle;\"><div style=\"font-size:13px;color:#616161;\">{Html(GetCompanyDisplayName(options))}</div><div style=\"font-size:22px;font-weight:700;\">{Html(GetProductDisplayName(options))}</div></td>");
        html.AppendLine($"<td align=\"right\" style=\"vertical-align:middle;white-space:nowrap;\"><div style=\"display:inline-block;padding:6px 12px;border-radius:16px;background:{statusColor};color:#ffffff;font-weight:600;\">{badge}</div></td>");
        html.AppendLine("</tr></table>");
        html.AppendLine("</td></tr>");
        html.AppendLine("<tr><td style=\"padding:28px;\">");
        html.AppendLine($"<h1 style=\"font-size:24px;margin:0 0 10px 0;\">{Html(headline)}</h1>");
        // The literal quote characters sit outside the encoded sourceName.
        html.AppendLine($"<p style=\"font-size:14px;line-height:22px;color:#616161;margin:0 0 22px 0;\">\"{Html(sourceName)}\" veritabanı kaynağının bağlandığı sunucuda aşağıdaki değişiklik(ler) tespit edildi.</p>");

        if (hasMissing)
        {
            html.AppendLine("<p style=\"font-size:15px;font-weight:600;margin:0 0 8px 0;\">Artık sunucuda bulunamayan (yedekleme kapsamındaki) veritabanları:</p>");
            html.AppendLine("<ul style=\"font-size:14px;line-height:24px;margin:0 0 14px 0;padding-left:20px;\">");
            // Each name is encoded separately, so a name containing angle brackets or ampersands
            // cannot break the list markup.
            foreach (string name in missingDatabaseNames)
            {
                html.AppendLine($"<li>{Html(name)}</li>");
            }
            html.AppendLine("</ul>");

            // The job list is shown only alongside missing databases; an empty list yields a
            // sentence saying no job currently uses the database instead of an empty join.
            if (affectedJobNames.Count > 0)
            {
                html.AppendLine($"<p style=\"font-size:14px;line-height:22px;color:#616161;margin:0 0 22px 0;\">Etkilenen yedekleme işleri: {Html(string.Join(", ", affectedJobNames))}.</p>");
            }
            else
            {
                html.AppendLine("<p style=\"font-size:14px;line-height:22px;color:#616161;margin:0 0 22px 0;\">Şu an bu veritabanını kullanan bir yedekleme işi görünmüyor.</p>");
            }
        }

        // When only new names exist, affectedJobNames is not rendered at all.
        if (hasNew)
        {
            html.AppendLine("<p style=\"font-size:15px;font-weight:600;margin:0 0 8px 0;\">Yeni tespit edilen veritabanları:</p>");
            html.AppendLine("<ul style=\"font-size:14px;line-height:24px;margin:0 0 22px 0;padding-left:20px;\">");
            foreach (string name in newDatabaseNames)
            {
                html.AppendLine($"<li>{Html(name)}</li>");
            }
            html.AppendLine("</ul>");
            html.AppendLine("<p style=\"font-size:14px;line-height:22px;color:#616161;margin:0;\">Bu veritabanlarını yedeklemeye dahil etmek isterseniz Veritabanı Kaynakları ekranından ilgili kaynağı düzenleyip listeye ekleyebilirsiniz - seçim tamamen sizin tercihinizdir.</p>");
        }

        html.AppendLine("</td></tr>");
        html.AppendLine($"<tr><td style=\"padding:18px 28px;background:#fafafa;color:#616161;font-size:12px;border-top:1px solid #eeeeee;\">Bu bildirim {Html(GetProductDisplayName(options))} tarafından otomatik gönderildi.</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("</body>");
        html.AppendLine("</html>");

        return html.ToString();
    }

    /// <summary>
    /// Statuses outside the four known values get a generic result subject rather than an
    /// exception.
    /// </summary>
    private static string CreateSubject(string productName, BackupRunResult result)
    {
        return result.Status switch
        {
            BackupRunStatus.Succeeded => $"{productName} - Yedekleme başarılı",
            BackupRunStatus.PartiallySucceeded => $"{productName} - Yedekleme kısmi başarılı",
            BackupRunStatus.Failed => $"{productName} - Yedekleme başarısız",
            BackupRunStatus.Cancelled => $"{productName} - Yedekleme iptal edildi",
            _ => $"{productName} - Yedekleme sonucu"
        };
    }

    /// <summary>
    /// Per-status switch used by NotifyBackupCompletedAsync. Cancelled runs are never mailed by it,
    /// and an unknown status returns true, so only IsEnabled decides for it.
    /// </summary>
    private static bool ShouldNotify(EmailOptions options, BackupRunStatus status)
    {
        return status switch
        {
            BackupRunStatus.Succeeded => options.NotifyOnSuccess,
            BackupRunStatus.PartiallySucceeded => options.NotifyOnPartialSuccess,
            BackupRunStatus.Failed => options.NotifyOnFailure,
            BackupRunStatus.Cancelled => false,
            _ => true
        };
    }

    /// <summary>
    /// Renders the run-result body: a header with a status badge, the run message, a summary table
    /// of times, duration, database names and total size, a per-target table, and a footer carrying
    /// the RunId.
    /// </summary>
    private static string CreateHtmlBody(EmailOptions options, BackupRunResult result)
    {
        string status = result.Status.GetDisplayName();
        // A neutral grey covers values outside the four known statuses; the badge text comes from
        // GetDisplayName.
        string statusColor = result.Status switch
        {
            BackupRunStatus.Succeeded => "#107C41",
            BackupRunStatus.PartiallySucceeded => "#986F0B",
            BackupRunStatus.Failed => "#C42B1C",
            BackupRunStatus.Cancelled => "#605E5C",
            _ => "#424242"
        };

        // Subtracting the two offsets compares absolute instants, so the duration is unaffected by
        // the local-time conversion applied to the displayed start and end.
        TimeSpan duration = result.FinishedAt - result.StartedAt;
        string logoImage = CreateLogoHtml(options);

        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"tr\">");
        html.AppendLine("<body style=\"margin:0;background:#f5f5f5;font-family:Segoe UI,Arial,sans-serif;color:#242424;\">");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"background:#f5f5f5;padding:28px 0;\">");
        html.AppendLine("<tr><td align=\"center\">");
        html.AppendLine("<table role=\"presentation\" width=\"640\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:640px;max-width:94%;background:#ffffff;border:1px solid #e0e0e0;border-radius:8px;overflow:hidden;\">");
        html.AppendLine("<tr><td style=\"padding:24px 28px;border-bottom:1px solid #eeeeee;\">");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\"><tr>");
        html.AppendLine($"<td style=\"width:52px;vertical-align:middle;\">{logoImage}</td>");
        html.AppendLine($"<td style=\"vertical-align:middle;\"><div style=\"font-size:13px;color:#616161;\">{Html(GetCompanyDisplayName(options))}</div><div style=\"font-size:22px;font-weight:700;\">{Html(GetProductDisplayName(options))}</div></td>");
        html.AppendLine($"<td align=\"right\" style=\"vertical-align:middle;white-space:nowrap;\"><div style=\"display:inline-block;padding:6px 12px;border-radius:16px;background:{statusColor};color:#ffffff;font-weight:600;\">{Html(status)}</div></td>");
        html.AppendLine("</tr></table>");
        html.AppendLine("</td></tr>");
        html.AppendLine("<tr><td style=\"padding:28px;\">");
        html.AppendLine($"<h1 style=\"font-size:24px;margin:0 0 10px 0;\">Yedekleme sonucu: {Html(status)}</h1>");
        html.AppendLine($"<p style=\"font-size:14px;line-height:22px;color:#616161;margin:0 0 22px 0;\">{Html(result.Message)}</p>");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:collapse;font-size:14px;\">");
        // LocalDateTime converts to the host's time zone and the g format follows the current
        // culture, so the same run reads differently on differently configured machines.
        AppendInfoRow(html, "Başlangıç", result.StartedAt.LocalDateTime.ToString("g"));
        AppendInfoRow(html, "Bitiş", result.FinishedAt.LocalDateTime.ToString("g"));
        // The custom format needs escaped colons; a run of 1 h 2 min 3 s shows as 01:02:03.
        AppendInfoRow(html, "Süre", duration.ToString(@"hh\:mm\:ss"));
        // An empty backup list shows a dash; otherwise database names are joined with commas in
        // list order.
        AppendInfoRow(html, "Veritabanı", result.DatabaseBackups.Count == 0 ? "-" : string.Join(", ", result.DatabaseBackups.Select(backup => backup.DatabaseName)));
        // Sizes are summed across all database backups; the null branch for an empty list makes
        // FormatBytes print a dash instead of 0 B.
        AppendInfoRow(html, "Yedek boyutu", FormatBytes(result.DatabaseBackups.Count == 0 ? null : result.DatabaseBackups.Sum(backup => backup.SizeBytes)));
        html.AppendLine("</table>");

        html.AppendLine("<h2 style=\"font-size:18px;margin:26px 0 12px 0;\">Hedefler</h2>");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:collapse;font-size:13px;\">");
        html.AppendLine("<tr style=\"background:#f7f7f7;\"><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Hedef</th><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Provider</th><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Durum</th><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Mesaj</th></tr>");

        // An empty target list gets a placeholder row spanning all four columns, and the loop
        // below then adds nothing.
        if (result.TargetResults.Count == 0)
        {
            html.AppendLine("<tr><td colspan=\"4\" style=\"padding:10px;border:1px solid #e5e5e5;color:#616161;\">Hedef sonucu bulunamadı.</td></tr>");
        }

        // Target name, provider, status and message are each encoded on their own.
        foreach (BackupTargetResult target in result.TargetResults)
        {
            html.AppendLine("<tr>");
            html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;\">{Html(target.TargetName)}</td>");
            html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;\">{Html(target.Provider.GetDisplayName())}</td>");
            html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;\">{Html(target.Status.GetDisplayName())}</td>");
            html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;\">{Html(target.Message)}</td>");
            html.AppendLine("</tr>");
        }

        html.AppendLine("</table>");
        html.AppendLine("</td></tr>");
        // The encoded RunId goes on a second footer line after the automatic-send notice.
        html.AppendLine($"<tr><td style=\"padding:18px 28px;background:#fafafa;color:#616161;font-size:12px;border-top:1px solid #eeeeee;\">Bu bildirim {Html(GetProductDisplayName(options))} tarafından otomatik gönderildi.<br />{Html(result.RunId)}</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("</body>");
        html.AppendLine("</html>");

        return html.ToString();
    }

    /// <summary>
    /// Produces the product name, a dash, the entity's display name and change display name, a
    /// colon, and the entity name; as plain subject text it is not encoded.
    /// </summary>
    private static string CreateConfigChangeSubject(string productName, ConfigurationChangeNotice notice)
    {
        string entity = notice.EntityKind.GetDisplayName();
        string change = notice.ChangeKind.GetDisplayName();

        return $"{productName} - {entity} {change}: {notice.EntityName}";
    }

    /// <summary>
    /// Green for created, amber for updated, red for deleted, grey for any other change kind.
    /// </summary>
    private static string GetConfigChangeBadgeColor(ConfigurationChangeKind changeKind)
    {
        return changeKind switch
        {
            ConfigurationChangeKind.Created => "#107C41",
            ConfigurationChangeKind.Updated => "#986F0B",
            ConfigurationChangeKind.Deleted => "#C42B1C",
            _ => "#424242"
        };
    }

    /// <summary>
    /// Renders the configuration-change body: a badge with the change name, a headline, one
    /// sentence about the named entity, and, when FieldChanges is non-empty, a table of old and new
    /// values.
    /// </summary>
    private static string CreateConfigChangeHtmlBody(EmailOptions options, ConfigurationChangeNotice notice)
    {
        string entity = notice.EntityKind.GetDisplayName();
        string change = notice.ChangeKind.GetDisplayName();
        string badgeColor = GetConfigChangeBadgeColor(notice.ChangeKind);
        string logoImage = CreateLogoHtml(options);

        // Created and Deleted get their own sentence; Updated and any other kind share the generic
        // wording. EntityName goes in raw here and the whole sentence is encoded once when written
        // below.
        string verb = notice.ChangeKind switch
        {
            ConfigurationChangeKind.Created => $"\"{notice.EntityName}\" adlı {entity.ToLowerInvariant()} eklendi.",
            ConfigurationChangeKind.Deleted => $"\"{notice.EntityName}\" adlı {entity.ToLowerInvariant()} kaldırıldı.",
            _ => $"\"{notice.EntityName}\" adlı {entity.ToLowerInvariant()} üzerinde değişiklik yapıldı."
        };

        var html = new StringBuilder();
        html.AppendLine("<!doctype html>");
        html.AppendLine("<html lang=\"tr\">");
        html.AppendLine("<body style=\"margin:0;background:#f5f5f5;font-family:Segoe UI,Arial,sans-serif;color:#242424;\">");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"background:#f5f5f5;padding:28px 0;\">");
        html.AppendLine("<tr><td align=\"center\">");
        html.AppendLine("<table role=\"presentation\" width=\"640\" cellspacing=\"0\" cellpadding=\"0\" style=\"width:640px;max-width:94%;background:#ffffff;border:1px solid #e0e0e0;border-radius:8px;overflow:hidden;\">");
        html.AppendLine("<tr><td style=\"padding:24px 28px;border-bottom:1px solid #eeeeee;\">");
        html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\"><tr>");
        html.AppendLine($"<td style=\"width:52px;vertical-align:middle;\">{logoImage}</td>");
        html.AppendLine($"<td style=\"vertical-align:middle;\"><div style=\"font-size:13px;color:#616161;\">{Html(GetCompanyDisplayName(options))}</div><div style=\"font-size:22px;font-weight:700;\">{Html(GetProductDisplayName(options))}</div></td>");
        html.AppendLine($"<td align=\"right\" style=\"vertical-align:middle;white-space:nowrap;\"><div style=\"display:inline-block;padding:6px 12px;border-radius:16px;background:{badgeColor};color:#ffffff;font-weight:600;\">{Html(change)}</div></td>");
        html.AppendLine("</tr></table>");
        html.AppendLine("</td></tr>");
        html.AppendLine("<tr><td style=\"padding:28px;\">");
        // The entity keeps its display casing while the change name is lower-cased with invariant
        // rules.
        html.AppendLine($"<h1 style=\"font-size:24px;margin:0 0 10px 0;\">{Html(entity)} {Html(change.ToLowerInvariant())}</h1>");
        html.AppendLine($"<p style=\"font-size:14px;line-height:22px;color:#616161;margin:0 0 22px 0;\">{Html(verb)}</p>");

        // With no field changes, the table and its header row are omitted entirely.
        if (notice.FieldChanges.Count > 0)
        {
            html.AppendLine("<h2 style=\"font-size:18px;margin:0 0 12px 0;\">Değişen alanlar</h2>");
            html.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"border-collapse:collapse;font-size:13px;\">");
            html.AppendLine("<tr style=\"background:#f7f7f7;\"><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Alan</th><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Önceki değer</th><th align=\"left\" style=\"padding:10px;border:1px solid #e5e5e5;\">Yeni değer</th></tr>");

            foreach (ConfigurationFieldChange field in notice.FieldChanges)
            {
                html.AppendLine("<tr>");
                html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;font-weight:600;\">{Html(field.FieldLabel)}</td>");
                // A null old or new value shows as a dash, so a field that was just set or cleared
                // still gets a visible cell.
                html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;color:#616161;\">{Html(field.OldValue ?? "-")}</td>");
                html.AppendLine($"<td style=\"padding:10px;border:1px solid #e5e5e5;\">{Html(field.NewValue ?? "-")}</td>");
                html.AppendLine("</tr>");
            }

            html.AppendLine("</table>");
        }

        html.AppendLine("</td></tr>");
        // The footer adds a request to check the change if the reader did not make it.
        html.AppendLine($"<tr><td style=\"padding:18px 28px;background:#fafafa;color:#616161;font-size:12px;border-top:1px solid #eeeeee;\">Bu bildirim {Html(GetProductDisplayName(options))} tarafından otomatik gönderildi. Bu değişikliği siz yapmadıysanız lütfen hemen kontrol edin.</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("</td></tr>");
        html.AppendLine("</table>");
        html.AppendLine("</body>");
        html.AppendLine("</html>");

        return html.ToString();
    }

    /// <summary>
    /// Returns an attachment only when the logo path is non-blank and the file exists; otherwise
    /// null, and callers add nothing. The file name and MIME type are taken from the path, and
    /// LogoContentId links it to the cid reference in the body.
    /// </summary>
    private static EmailAttachment? CreateLogoAttachment(EmailOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.BrandLogoFilePath) || !File.Exists(options.BrandLogoFilePath))
        {
            return null;
        }

        return new EmailAttachment(
            Path.GetFileName(options.BrandLogoFilePath),
            GetContentType(options.BrandLogoFilePath),
            options.BrandLogoFilePath,
            null,
            true,
            LogoContentId);
    }

    /// <summary>
    /// Same condition as CreateLogoAttachment. When it holds, the image points at the inline
    /// attachment by content id; otherwise it uses the data URI from ActivationEmailTemplates, so
    /// the header shows an image without any attachment.
    /// </summary>
    private static string CreateLogoHtml(EmailOptions options)
    {
        if (!string.IsNullOrWhiteSpace(options.BrandLogoFilePath) && File.Exists(options.BrandLogoFilePath))
        {
            return "<img src=\"cid:calritix-chrono-backup-logo\" width=\"44\" height=\"44\" alt=\"Calritix\" style=\"display:block;width:44px;height:44px;border-radius:22px;\" />";
        }

        return $"<img src=\"{ActivationEmailTemplates.EmbeddedLogoDataUri}\" width=\"44\" height=\"44\" alt=\"Calritix\" style=\"display:block;width:44px;height:44px;border-radius:22px;\" />";
    }

    /// <summary>
    /// The extension is lower-cased first, so LOGO.JPG maps to image/jpeg, while .png, .bmp or no
    /// extension at all fall through to image/png.
    /// </summary>
    private static string GetContentType(string filePath)
    {
        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".ico" => "image/x-icon",
            ".svg" => "image/svg+xml",
            _ => "image/png"
        };
    }

    /// <summary>
    /// Blank or whitespace-only names fall back to a fixed default; any other configured value is
    /// returned unchanged.
    /// </summary>
    private static string GetProductDisplayName(EmailOptions options)
    {
        return string.IsNullOrWhiteSpace(options.ProductDisplayName)
            ? "Chrono Backup"
            : options.ProductDisplayName;
    }

    // Daha önce kaydedilmiş hatalı şirket adları doğru ada çevrilir.
    private static readonly string[] LegacyIncorrectCompanyDisplayNames = ["Calritix İş Uygulamaları", "Calritix İş Uygulamalrı"];

    /// <summary>
    /// Blank names get the same fixed default as the listed names. Matching is ordinal and ignores
    /// case but does not trim, so a listed name with a trailing space is returned as configured.
    /// </summary>
    private static string GetCompanyDisplayName(EmailOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.CompanyDisplayName)
            || LegacyIncorrectCompanyDisplayNames.Contains(options.CompanyDisplayName, StringComparer.OrdinalIgnoreCase))
        {
            return "Calritix Sistem Araçları";
        }

        return options.CompanyDisplayName;
    }

    /// <summary>
    /// Writes one two-column summary row; both label and value are encoded, so callers pass plain
    /// text.
    /// </summary>
    private static void AppendInfoRow(StringBuilder builder, string label, string value)
    {
        builder.AppendLine("<tr>");
        builder.AppendLine($"<td style=\"width:160px;padding:9px 0;color:#616161;border-bottom:1px solid #eeeeee;\">{Html(label)}</td>");
        builder.AppendLine($"<td style=\"padding:9px 0;border-bottom:1px solid #eeeeee;font-weight:600;\">{Html(value)}</td>");
        builder.AppendLine("</tr>");
    }

    /// <summary>
    /// Divides by 1024 until the value drops below 1024 or the TB unit is reached, then prints up
    /// to two decimals with trailing zeros dropped. Examples: 500 gives 500 B, 1048576 gives 1 MB,
    /// and 3 × 1024⁵ bytes stays in TB as 3072 TB; null gives a dash.
    /// </summary>
    private static string FormatBytes(long? bytes)
    {
        if (!bytes.HasValue)
        {
            return "-";
        }

        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double value = bytes.Value;
        int unitIndex = 0;

        while (value >= 1024 && unitIndex < units.Length - 1)
        {
            value /= 1024;
            unitIndex++;
        }

        // The 0.## format rounds, so 1535 bytes, about 1.499 KB, prints as 1.5 KB.
        return $"{value:0.##} {units[unitIndex]}";
    }

    /// <summary>
    /// WebUtility.HtmlEncode escapes angle brackets, ampersands and quote characters; dynamic text
    /// from options, results and notices passes through here before entering body markup, while
    /// subjects do not.
    /// </summary>
    private static string Html(string value)
    {
        return WebUtility.HtmlEncode(value);
    }
}

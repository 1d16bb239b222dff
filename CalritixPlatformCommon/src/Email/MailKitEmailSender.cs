/*
 * Builds the whole MIME message before any network work, which includes reading attachment files,
 * then uses a fresh SmtpClient per call. The security mode is mapped from EmailSecurityMode,
 * credentials are sent only in UsernamePassword mode, and nothing is shared between calls.
 */
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Calritix.Platform.Common.Email;

/// <summary>
/// Sends mail over SMTP with MailKit. Each call opens its own connection, secured and
/// authenticated as the options' SmtpEmailSettings say, and closes it after the message.
/// </summary>
public sealed class MailKitEmailSender : IEmailSender
{
    public async Task SendAsync(EmailOptions options, EmailMessage message, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        ArgumentNullException.ThrowIfNull(message);

        // Building first means an unreadable attachment file or a bad content type throws before a
        // connection is opened.
        MimeMessage mime = await CreateMimeMessageAsync(options, message, cancellationToken).ConfigureAwait(false);
        SmtpEmailSettings smtp = options.Smtp;

        // The using disposes the client even when connect, authenticate or send throws;
        // DisconnectAsync is reached only after a successful send.
        using var client = new SmtpClient();
        await client.ConnectAsync(smtp.Host, smtp.Port, ToSecureSocketOptions(smtp.SecurityMode), cancellationToken)
            .ConfigureAwait(false);

        if (smtp.AuthenticationMode == EmailAuthenticationMode.UsernamePassword)
        {
            // A null UserName or Password is sent as an empty string.
            await client.AuthenticateAsync(smtp.UserName ?? string.Empty, smtp.Password ?? string.Empty, cancellationToken)
                .ConfigureAwait(false);
        }

        await client.SendAsync(mime, cancellationToken).ConfigureAwait(false);
        // True sends QUIT to the server before closing the socket.
        await client.DisconnectAsync(true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The body is HTML or plain text as IsBodyHtml says. Inline attachments become linked
    /// resources carrying their ContentId, so the HTML reaches them by "cid:"; the rest are
    /// ordinary attachments.
    /// </summary>
    private static async Task<MimeMessage> CreateMimeMessageAsync(
        EmailOptions options,
        EmailMessage message,
        CancellationToken cancellationToken)
    {
        var mime = new MimeMessage();
        mime.From.Add(new MailboxAddress(options.FromDisplayName, options.FromAddress));

        if (!string.IsNullOrWhiteSpace(options.ReplyToAddress))
        {
            // A blank ReplyToAddress adds no Reply-To header; a non-blank one must parse as a
            // single mailbox or this throws.
            mime.ReplyTo.Add(MailboxAddress.Parse(options.ReplyToAddress));
        }

        foreach (EmailRecipient recipient in message.Recipients)
        {
            var address = new MailboxAddress(recipient.DisplayName, recipient.Address);
            // Any kind other than Cc or Bcc, including an undeclared enum number, lands in To.
            InternetAddressList list = recipient.Kind switch
            {
                EmailRecipientKind.Cc => mime.Cc,
                EmailRecipientKind.Bcc => mime.Bcc,
                _ => mime.To
            };
            list.Add(address);
        }

        mime.Subject = message.Subject;

        var builder = new BodyBuilder();
        // Only one body part is set, so an HTML mail carries no plain-text alternative.
        if (message.IsBodyHtml)
        {
            builder.HtmlBody = message.Body;
        }
        else
        {
            builder.TextBody = message.Body;
        }

        foreach (EmailAttachment attachment in message.Attachments)
        {
            // FilePath takes precedence over Content; when both are null the attachment is empty.
            byte[] content = attachment.FilePath is null
                ? attachment.Content ?? []
                : await File.ReadAllBytesAsync(attachment.FilePath, cancellationToken).ConfigureAwait(false);
            var contentType = ContentType.Parse(attachment.ContentType);

            MimeEntity entity = attachment.IsInline
                ? builder.LinkedResources.Add(attachment.FileName, content, contentType)
                : builder.Attachments.Add(attachment.FileName, content, contentType);

            // A blank ContentId leaves the entity's id as the builder set it, so HTML referencing
            // "cid:" needs a non-blank one.
            if (!string.IsNullOrWhiteSpace(attachment.ContentId))
            {
                entity.ContentId = attachment.ContentId;
            }
        }

        mime.Body = builder.ToMessageBody();
        return mime;
    }

    /// <summary>
    /// Auto is also the fallback for any value not listed.
    /// </summary>
    private static SecureSocketOptions ToSecureSocketOptions(EmailSecurityMode mode) => mode switch
    {
        EmailSecurityMode.None => SecureSocketOptions.None,
        EmailSecurityMode.SslOnConnect => SecureSocketOptions.SslOnConnect,
        EmailSecurityMode.StartTls => SecureSocketOptions.StartTls,
        EmailSecurityMode.StartTlsWhenAvailable => SecureSocketOptions.StartTlsWhenAvailable,
        _ => SecureSocketOptions.Auto
    };
}

namespace Calritix.Platform.Common.Email;

/// <summary>
/// One mail to send: subject, plain or HTML body, recipients and attachments (inline ones are
/// referenced from the HTML body by "cid:" + ContentId).
/// </summary>
public sealed class EmailMessage
{
    public string Subject { get; set; } = string.Empty;

    public string Body { get; set; } = string.Empty;

    public bool IsBodyHtml { get; set; }

    public List<EmailRecipient> Recipients { get; set; } = [];

    public List<EmailAttachment> Attachments { get; set; } = [];
}

/// <summary>
/// One address; DisplayName is optional and Kind places it in To, Cc or Bcc.
/// </summary>
public sealed record EmailRecipient(string Address, string? DisplayName = null, EmailRecipientKind Kind = EmailRecipientKind.To);

public enum EmailRecipientKind
{
    To,
    Cc,
    Bcc
}

/// <summary>
/// An attachment read from FilePath or, when that is null, from Content. An inline attachment is
/// shown in the HTML body where it is referenced by ContentId.
/// </summary>
public sealed record EmailAttachment(
    string FileName,
    string ContentType,
    string? FilePath,
    byte[]? Content,
    bool IsInline = false,
    string? ContentId = null);

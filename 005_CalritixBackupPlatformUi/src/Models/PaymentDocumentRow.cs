/*
 * A row for a payment document list that maps the raw document type to a Turkish label and the
 * upload time to local text.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>Platform yöneticisinin görünümde dekont listesi satırı.</summary>
public sealed class PaymentDocumentRow
{
    public required string DocumentId { get; init; }

    public required string PaymentId { get; init; }

    public required string DocumentType { get; init; }

    public required string OriginalFileName { get; init; }

    public DateTimeOffset UploadedAtUtc { get; init; }

    /// <summary>
    /// For example, Receipt becomes Dekont, and any unmapped type is shown as its raw string.
    /// </summary>
    public string DocumentTypeText => this.DocumentType switch
    {
        "Receipt" => "Dekont",
        "Invoice" => "Fatura",
        "Voucher" => "Makbuz",
        "Other" => "Diğer",
        _ => this.DocumentType,
    };

    public string UploadedAtDisplay => this.UploadedAtUtc.LocalDateTime.ToString("dd.MM.yyyy HH:mm");
}

/*
 * A row for a payments grid, with identifiers, amounts, billing period and references already
 * filled in. Computed properties turn raw method and status strings into Turkish labels and decide
 * which actions the row allows. Each Can flag reads only Status, so a grid can enable its buttons
 * straight from the row.
 */
namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Platform yöneticisinin görünümde ödemeler ekranındaki satır modeli. Kurum adı,
/// ürün adı ve atanmış depolama sunucusu adı önceden zenginleştirilir.
/// </summary>
public sealed class PaymentRow
{
    public required string PaymentId { get; init; }

    public required string SubscriptionId { get; init; }

    public required string TenantId { get; init; }

    public required string TenantTitle { get; init; }

    public required string ProductId { get; init; }

    public required string ProductName { get; init; }

    public decimal Amount { get; init; }

    public required string Currency { get; init; }

    public required string Status { get; init; }

    public DateTimeOffset DueAtUtc { get; init; }

    public DateTimeOffset BillingPeriodStart { get; init; }

    public DateTimeOffset BillingPeriodEnd { get; init; }

    public string? Method { get; init; }

    public string? Provider { get; init; }

    public string? ProviderTransactionReference { get; init; }

    public string? Reference { get; init; }

    public int DocumentCount { get; init; }

    public string? Note { get; init; }

    public string? RejectionReason { get; init; }

    public string? AssignedStorageServerId { get; init; }

    public string? AssignedStorageServerName { get; init; }

    /// <summary>
    /// The placeholder is used only when the name is null; an empty string is shown as it is.
    /// </summary>
    public string AssignedStorageServerDisplay =>
        this.AssignedStorageServerName ?? "— atanmamış —";

    /// <summary>
    /// A null Method matches no case and is returned as null.
    /// </summary>
    public string MethodText => this.Method switch
    {
        "Cash" => "Nakit",
        "BankTransfer" => "Havale/EFT",
        "CreditCard" => "Kredi Kartı",
        "OnlinePayment" => "Online Ödeme",
        "Other" => "Diğer",
        _ => this.Method,
    };

    public string StatusText => this.Status switch
    {
        "Pending" => "Beklemede",
        "Paid" => "Ödendi",
        "Overdue" => "Gecikti",
        "Refunded" => "İade Edildi",
        "Cancelled" => "İptal Edildi",
        "Rejected" => "Reddedildi",
        _ => this.Status,
    };

    /// <summary>
    /// N2 follows the current culture, so 1234.5 with TRY shows as 1.234,50 TRY under Turkish
    /// settings or 1,234.50 TRY under English.
    /// </summary>
    public string AmountDisplay => $"{this.Amount:N2} {this.Currency}";

    public string BillingPeriodStartDisplay =>
        this.BillingPeriodStart.LocalDateTime.ToString("dd.MM.yyyy");

    public string BillingPeriodEndDisplay =>
        this.BillingPeriodEnd.LocalDateTime.ToString("dd.MM.yyyy");

    /// <summary>
    /// Only unsettled payments, Pending or Overdue, can be marked paid or rejected. Editing is
    /// narrower and allows Pending alone.
    /// </summary>
    public bool CanMarkPaid => this.Status is "Pending" or "Overdue";

    public bool CanReject => this.Status is "Pending" or "Overdue";

    public bool CanEdit => this.Status == "Pending";

    /// <summary>
    /// Deletion is blocked only for Paid and Refunded, so Cancelled, Rejected and unknown statuses
    /// stay deletable.
    /// </summary>
    public bool CanDelete => this.Status is not ("Paid" or "Refunded");

    public bool CanResendApprovalNotification => this.Status == "Paid";
}

/*
 * Grid row for one subscription. It turns status and billing-cycle codes into Turkish labels and
 * falls back to the raw code when a code is unknown. It also formats dates, quota, price and user
 * limit as text. PaymentPickerLabel combines the product name with the cycle and status labels.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class SubscriptionRow
{
    public required string SubscriptionId { get; init; }
    public required string TenantId { get; init; }
    public required string TenantTitle { get; init; }
    public required string ProductId { get; init; }
    public required string ProductName { get; init; }
    public string? ProductVersionId { get; init; }
    public required string Status { get; init; }
    public long StorageQuotaBytes { get; init; }
    public DateTimeOffset? StartDate { get; init; }
    public DateTimeOffset? EndDate { get; init; }
    public DateTimeOffset? RenewalDate { get; init; }
    public string? AssignedStorageServerId { get; init; }
    public string? AssignedStorageServerName { get; init; }
    public decimal? PriceAmount { get; init; }
    public string? PriceCurrency { get; init; }
    public required string BillingCycle { get; init; }
    public int? UserLimit { get; init; }

    public string StatusText => Status switch
    {
        "Active" => "Aktif",
        "Paused" => "Duraklatıldı",
        "Cancelled" => "İptal Edildi",
        "Expired" => "Süresi Doldu",
        _ => Status
    };

    /// <summary>
    /// Converts with binary units, so 1073741824 bytes shows as 1.00 GB, with separators from the
    /// current culture.
    /// </summary>
    public string StorageQuotaDisplay => $"{StorageQuotaBytes / 1024.0 / 1024.0 / 1024.0:N2} GB";
    public string StartDateDisplay => StartDate.HasValue ? StartDate.Value.LocalDateTime.ToString("dd.MM.yyyy") : "-";
    /// <summary>
    /// A missing end date reads "Süresiz", unlike the other dates, which show "-".
    /// </summary>
    public string EndDateDisplay => EndDate.HasValue ? EndDate.Value.LocalDateTime.ToString("dd.MM.yyyy") : "Süresiz";
    public string RenewalDateDisplay => RenewalDate.HasValue ? RenewalDate.Value.LocalDateTime.ToString("dd.MM.yyyy") : "-";
    /// <summary>
    /// The amount is formatted with the current culture and followed by the currency code as
    /// stored, e.g. 1234.5 and TRY give "1,234.50 TRY" under an en-US culture.
    /// </summary>
    public string PriceDisplay => PriceAmount.HasValue ? $"{PriceAmount:N2} {PriceCurrency}" : "-";
    public string BillingCycleText => BillingCycle switch
    {
        "OneTime" => "Tek Seferlik",
        "Monthly" => "Aylık",
        "Yearly" => "Yıllık",
        _ => BillingCycle
    };
    public string UserLimitDisplay => UserLimit.HasValue ? $"{UserLimit} kullanıcı" : "-";
    /// <summary>
    /// For example, a monthly active subscription to a product named Backup yields "Backup - Aylık
    /// (Aktif)".
    /// </summary>
    public string PaymentPickerLabel => $"{ProductName} - {BillingCycleText} ({StatusText})";
}

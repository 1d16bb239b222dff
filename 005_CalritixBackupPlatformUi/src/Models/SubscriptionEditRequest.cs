/*
 * Mutable edit model for a subscription, with settable properties so form fields can bind to it
 * directly.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class SubscriptionEditRequest
{
    public Guid? ProductVersionId { get; set; }
    public long StorageQuotaBytes { get; set; }
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public decimal? PriceAmount { get; set; }
    public string? PriceCurrency { get; set; }
    /// <summary>
    /// Defaults to "OneTime", one of the cycle codes that SubscriptionRow translates for display.
    /// </summary>
    public string BillingCycle { get; set; } = "OneTime";
    public int? UserLimit { get; set; }
    public Guid? AssignedStorageServerId { get; set; }
}

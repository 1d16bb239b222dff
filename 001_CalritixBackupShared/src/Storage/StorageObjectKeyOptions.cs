/*
 * Lays out object keys as templates with brace placeholders. The tenant template puts tenant,
 * subscription, client and application segments in front of the same layout the default template
 * uses.
 */
namespace Calritix.Backup.Shared.Storage;

public sealed class StorageObjectKeyOptions
{
    public const string DefaultTemplate =
        "{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}";

    public const string TenantTemplate =
        "tenants/{tenantId}/subscriptions/{subscriptionId}/clients/{clientId}/apps/{application}/{sourceCategory}/{sourceName}/{yyyy}-{MM}-{dd}_{runId}/{fileName}";

    /// <summary>
    /// Setting this flag does not change Template in this class, which keeps DefaultTemplate until
    /// it is assigned.
    /// </summary>
    public bool UseTenantPartition { get; set; }

    public string Template { get; set; } = DefaultTemplate;

    public string TenantId { get; set; } = string.Empty;

    public string SubscriptionId { get; set; } = string.Empty;

    public string ClientId { get; set; } = string.Empty;

    public string ApplicationSegment { get; set; } = "chrono-backup";
}

/*
 * Builds storage object keys for migrated backups. Each key starts with a
 * tenants/{tenant}/subscriptions/{subscription} prefix and then, for the backup-file and catalog
 * keys, an optional clients segment. Keys are built for backup files, per-run catalog JSON and the
 * config snapshot file.
 */
namespace Calritix.Backup.Migrator.Migration;

public static class LegacyObjectKeyBuilder
{
    private const string ApplicationSegment = "chrono-backup";
    private const string DatabaseSourceCategory = "Veritabani";
    private const string CatalogSegment = "_catalog";
    private const string ConfigSegment = "_config";
    private const string ConfigFileName = "backup-settings.enc";

    /// <summary>
    /// The run folder is StartedAt formatted as yyyy-MM-dd with the invariant culture, then an
    /// underscore and RunId, so the folder name does not change with machine culture.
    /// </summary>
    public static string BuildNewObjectKey(
        string tenantId,
        string subscriptionId,
        string clientId,
        LegacyBackupDetail detail) =>
        $"tenants/{tenantId}/subscriptions/{subscriptionId}/{BuildClientSegment(clientId)}apps/{ApplicationSegment}/{DatabaseSourceCategory}/{detail.DatabaseName}/{detail.StartedAt.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)}_{detail.RunId}/{detail.FileName}";

    public static string BuildCatalogObjectKey(
        string tenantId,
        string subscriptionId,
        string clientId,
        string runId) =>
        $"tenants/{tenantId}/subscriptions/{subscriptionId}/{BuildClientSegment(clientId)}apps/{ApplicationSegment}/{CatalogSegment}/{runId}.json";

    /// <summary>
    /// A null, empty or whitespace client id drops the segment entirely, so the key goes straight
    /// from the subscription to apps.
    /// </summary>
    private static string BuildClientSegment(string clientId) =>
        string.IsNullOrWhiteSpace(clientId)
            ? string.Empty
            : $"clients/{clientId}/";

    /// <summary>
    /// Unlike the other keys, this one writes the clients segment directly rather than through
    /// BuildClientSegment.
    /// </summary>
    public static string BuildConfigSnapshotObjectKey(
        string tenantId,
        string subscriptionId,
        string clientId) =>
        $"tenants/{tenantId}/subscriptions/{subscriptionId}/clients/{clientId}/apps/{ApplicationSegment}/{ConfigSegment}/{ConfigFileName}";
}

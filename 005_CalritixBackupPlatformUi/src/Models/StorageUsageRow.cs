namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Bir tenant icin sync/backup hacim kullanim ozeti — Rapor sayfasi grid satiri.
/// </summary>
public sealed class StorageUsageRow
{
    public required string TenantId { get; init; }
    public required string CompanyName { get; init; }
    public required string ApplicationCode { get; init; }
    public double SyncUsedGb { get; init; }
    /// <summary>
    /// A quota of zero or below gives a sync percentage of 0.
    /// </summary>
    public double SyncQuotaGb { get; init; }
    /// <summary>
    /// BackupUsagePercent reads this with .Value whenever BackupQuotaGb is positive. It must be set
    /// in that case, or the property throws.
    /// </summary>
    public double? BackupUsedGb { get; init; }
    public double? BackupQuotaGb { get; init; }
    public string? QuotaPolicyOverrideText { get; init; }
    public string? StatusText { get; init; }

    /// <summary>Sync kullanim yuzdesi (0-100+).</summary>
    public double SyncUsagePercent => SyncQuotaGb > 0 ? Math.Round(SyncUsedGb / SyncQuotaGb * 100, 1) : 0;
    /// <summary>Backup kullanim yuzdesi; backup kotasi yoksa <c>null</c>.</summary>
    public double? BackupUsagePercent =>
        BackupQuotaGb is > 0 ? Math.Round(BackupUsedGb!.Value / BackupQuotaGb.Value * 100, 1) : null;
}

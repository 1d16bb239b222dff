namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Merkezi registry'deki bir depolama sunucusunun grid satırı — token değil, ad, uç ve durum.
/// </summary>
public sealed class StorageServerRow
{
    public required string StorageServerId { get; init; }
    public required string Name { get; init; }
    public required string Endpoint { get; init; }
    /// <summary>Eski kayitlarda (0029 öncesi) <see cref="RegionName"/> bos donebilir; geriye donuk gosterim icin tutulur.</summary>
    public string? Region { get; init; }
    public string? RegionId { get; init; }
    /// <summary>
    /// RegionDisplay prefers this over Region and shows "-" only when both are null.
    /// </summary>
    public string? RegionName { get; init; }
    public required string DerivedBucketName { get; init; }
    public required string AccessKey { get; init; }
    public required string SecretKey { get; init; }
    public bool UseSsl { get; init; }
    /// <summary>
    /// If this is zero or negative, UsagePercent and AllocationPercent return 0 instead of dividing
    /// by zero. GB values divide by 1024³, so 10737418240 bytes shows as "10 GB".
    /// </summary>
    public long TotalCapacityBytes { get; init; }
    public long UsedCapacityBytes { get; init; }
    /// <summary>
    /// Allocation is not clamped to the total. Over-allocation therefore gives a percentage above
    /// 100, for example 12 GB of 10 GB gives %120.
    /// </summary>
    public long AllocatedCapacityBytes { get; init; }
    /// <summary>
    /// This is a fraction, not a percentage. WarningStateDisplay multiplies it by 100 before
    /// comparing, so 0.8 with 8 GB allocated of 10 GB gives 80 &gt;= 80, which shows "Eşik Aşıldı".
    /// </summary>
    public double? WarningThresholdPercentageOverride { get; init; }
    public bool IsActive { get; init; }
    public int AssignedTenantCount { get; init; }
    public DateTimeOffset CreatedAtUtc { get; init; }
    /// <summary>Optimistic concurrency — controller <c>Version</c> bekliyor.</summary>
    public uint Version { get; init; }

    /// <summary>Planlı bakım, UTC; güne çevrilince <see cref="ScheduledMaintenanceDisplay"/> ile gösterilir.</summary>
    public DateTimeOffset? ScheduledMaintenanceAtUtc { get; init; }

    /// <summary>
    /// The UTC instant is turned into local time before formatting, so near midnight the shown day
    /// can differ from the UTC day. A null value shows "-".
    /// </summary>
    public string ScheduledMaintenanceDisplay => ScheduledMaintenanceAtUtc is { } u
        ? u.LocalDateTime.ToString("dd.MM.yyyy")
        : "-";

    public string StatusText => IsActive ? "Aktif" : "Pasif";

    /// <summary>Toplam kapasite (GB cinsinden) — sadece goruntuleme.</summary>
    public double TotalCapacityGb => TotalCapacityBytes / 1024.0 / 1024.0 / 1024.0;
    /// <summary>Toplam kapasite, goruntuleme metni.</summary>
    public string TotalCapacityDisplay => $"{TotalCapacityGb:N0} GB";

    /// <summary>Dolu alan (GB cinsinden) — sadece goruntuleme.</summary>
    public double UsedCapacityGb => UsedCapacityBytes / 1024.0 / 1024.0 / 1024.0;
    /// <summary>Dolu alan, goruntuleme metni.</summary>
    public string UsedCapacityDisplay => $"{UsedCapacityGb:N1} GB";
    /// <summary>Dolu alan / toplam kapasite (%0-100), dolu yuzdesi sutunu/durum rozeti icin.</summary>
    public double UsagePercent => TotalCapacityBytes > 0
        ? Math.Round((double)UsedCapacityBytes / TotalCapacityBytes * 100, 1)
        : 0;
    /// <summary>Dolu/Toplam metni, ornegin "1,2 GB / 10 GB (%12)".</summary>
    public string UsageDisplay => $"{UsedCapacityDisplay} / {TotalCapacityDisplay} (%{UsagePercent:N0})";
    /// <summary>Sadece yuzde metni, kullanim rozeti icin ("%12").</summary>
    public string UsagePercentDisplay => $"%{UsagePercent:N0}";

    /// <summary>Tahsis edilmis kapasite — sadece goruntuleme.</summary>
    public double AllocatedCapacityGb => AllocatedCapacityBytes / 1024.0 / 1024.0 / 1024.0;
    /// <summary>Tahsis edilmis kapasite, goruntuleme metni.</summary>
    public string AllocatedCapacityDisplay => $"{AllocatedCapacityGb:N1} GB";
    /// <summary>Tahsis edilen / toplam kapasite (%0-100).</summary>
    public double AllocationPercent => TotalCapacityBytes > 0
        ? Math.Round((double)AllocatedCapacityBytes / TotalCapacityBytes * 100, 1)
        : 0;
    /// <summary>Tahsis/Toplam metni, ornegin "8 GB / 10 GB (%80)".</summary>
    public string AllocationDisplay => $"{AllocatedCapacityDisplay} / {TotalCapacityDisplay} (%{AllocationPercent:N0})";
    /// <summary>Sadece tahsis yuzde metni, "%80".</summary>
    public string AllocationPercentDisplay => $"%{AllocationPercent:N0}";

    /// <summary>Tahsis edilen alan esigi asiyor mu, renkli rozet icin — esik tanimli degilse "-".</summary>
    public string WarningStateDisplay => WarningThresholdPercentageOverride is double threshold
        ? (AllocationPercent >= threshold * 100 ? "Eşik Aşıldı" : "Normal")
        : "-";

    /// <summary>Tablo/durum sekmesi icin gorunen bolge: bolge-katalog adi varsa onu, yoksa eski serbest metin alanini kullanir.</summary>
    public string RegionDisplay => RegionName ?? Region ?? "-";
}

namespace Calritix.Backup.Platform.Ui.Models;

/// <summary>
/// Kullanıcı sayısı bazlı doğrulama satırı — tenant sınırı vs. mevcut kullanıcı sayısı
/// karşılaştırması.
/// </summary>
public sealed class UserLimitValidationRow
{
    public required string TenantId { get; init; }

    public required string TenantTitle { get; init; }

    /// <summary>
    /// Counts stay numeric here, while policy and status arrive already worded.
    /// </summary>
    public int CurrentUsers { get; init; }

    public int MaxUsers { get; init; }

    public required string PolicyText { get; init; }

    public required string StatusText { get; init; }
}

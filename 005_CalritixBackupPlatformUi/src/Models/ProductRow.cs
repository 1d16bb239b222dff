/*
 * Display row for a product in a list, carrying identity, category, tenant count and current
 * price, plus Turkish display text for status and pricing basis.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProductRow
{
    public required string ProductId { get; init; }

    public required string Code { get; init; }

    public required string Name { get; init; }

    public string? Description { get; init; }

    public required string CategoryId { get; init; }

    public required string CategoryName { get; init; }

    public bool IsActive { get; init; }

    public uint Version { get; init; }

    public int ActiveTenantCount { get; init; }

    public string? CurrentVersionNumber { get; init; }

    public required string PricingBasis { get; init; }

    public decimal? CurrentPriceAmount { get; init; }

    public string? CurrentPriceCurrency { get; init; }

    public string StatusText => IsActive ? "Aktif" : "Pasif";

    /// <summary>
    /// Known basis codes map to Turkish labels; any other value is shown unchanged.
    /// </summary>
    public string PricingBasisText =>
        PricingBasis switch
        {
            "StorageBased" => "Depolama Bazlı",
            "UserBased" => "Kullanıcı Bazlı",
            _ => PricingBasis
        };

    /// <summary>
    /// Shows a dash when there is no current price; otherwise the currency is appended as stored,
    /// even when it is null.
    /// </summary>
    public string CurrentPriceDisplay => CurrentPriceAmount.HasValue ? $"{CurrentPriceAmount:N2} {CurrentPriceCurrency}" : "-";

    public string? VelopackUpdateFeedUrl { get; init; }
}

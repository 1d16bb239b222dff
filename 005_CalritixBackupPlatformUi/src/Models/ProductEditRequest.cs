/*
 * A mutable draft for a product editor.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed class ProductEditRequest
{
    public string Code { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to StorageBased. The initial version and price fields are optional and stay null
    /// unless they are filled.
    /// </summary>
    public string PricingBasis { get; set; } = "StorageBased";

    public string? Description { get; set; }

    public Guid CategoryId { get; set; }

    public string? VelopackUpdateFeedUrl { get; set; }

    public string? InitialVersionNumber { get; set; }

    public decimal? InitialPriceAmount { get; set; }

    public string? InitialPriceCurrency { get; set; }
}

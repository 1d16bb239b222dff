/*
 * Product choice for selection lists; ToString returns Name so a list shows it.
 */
namespace Calritix.Backup.Platform.Ui.Models;

public sealed record ProductOption(Guid ProductId, string Name, string PricingBasis)
{
    public override string ToString()
        => Name;

    /// <summary>
    /// The match ignores case; any other basis leaves both flags false.
    /// </summary>
    public bool IsStorageBased => string.Equals(PricingBasis, "StorageBased", StringComparison.OrdinalIgnoreCase);

    public bool IsUserBased => string.Equals(PricingBasis, "UserBased", StringComparison.OrdinalIgnoreCase);
}

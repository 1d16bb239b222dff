using Calritix.Backup.Platform.Domain.Products;
using Calritix.Backup.Platform.Domain.Tenants;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

/// <summary>
/// Seat (kullanıcı) limiti politikasını tek noktada tanımlar.
/// </summary>
public static class SeatLimitPolicy
{
    /// <summary>
    /// Verilen ödeme/fiyatlama esasına göre ilgili abonelik için kullanıcı limiti <b>zorunlu</b> muydu?
    /// <c>storageQuotaBytes == 0</c> yalnız geçmiş <see cref="PricingBasis.None"/> kalıntıları için okunur.
    /// </summary>
    public static bool IsSeatLimited(PricingBasis pricingBasis, long storageQuotaBytes)
        => pricingBasis == PricingBasis.UserBased || (pricingBasis == PricingBasis.None && storageQuotaBytes == 0L);
}

/*
 * Subscription lifecycle states; values are implicit, Active = 0 through PendingPayment = 4, so
 * inserting a member mid-list renumbers later ones.
 */
using System.ComponentModel.DataAnnotations;

namespace Calritix.Backup.Platform.Domain.Subscriptions;

public enum SubscriptionStatus
{
    [Display(Name = "Aktif")]
    Active,

    [Display(Name = "Duraklatıldı")]
    Paused,

    [Display(Name = "İptal Edildi")]
    Cancelled,

    [Display(Name = "Süresi Doldu")]
    Expired,

    [Display(Name = "Ödeme Bekliyor")]
    PendingPayment
}
